/*
 * Links pages of an item hierarchy through MessagingCenter. Each instance knows its depth and
 * opens the children of an item one level down, pushing either a typed items page or a general
 * items page. It also relays reread requests from a child item to its parent. Message names end in
 * the level or page type, so sender and subscriber must agree on those values.
 */
using System;
using System.Linq;
using Wms.Model;
using Wms.ViewModel;
using Xamarin.Forms;
using System.Collections.Generic;
using Common.Core.Tools;

namespace Wms.View
{
    public class HierarchyNavigation
    {
        /// <summary>
        /// Invoked each time a message arrives rather than once, so the push goes to whatever
        /// navigation is current at that moment.
        /// </summary>
        public Func<INavigation> GetNavigation { get; set; }

        /// <summary>
        /// Depth of the owning page; children open at Level + 1, so an instance at Level 0 listens
        /// for OpenChildItems1.
        /// </summary>
        public int Level { get; set; }

        public string HierarchyPageType { get; set; }

        public HierarchyNavigation(Func<INavigation> navigation, int level, string hierarchyPageType) : this(navigation, level)
        {
            HierarchyPageType = hierarchyPageType;
        }

        public HierarchyNavigation(Func<INavigation> navigation, int level)
        {
            GetNavigation = navigation;
            Level = level;
        }

        public void SubscribeToNavigationEvents(ProcessViewModel processViewModel)
        {
            var messageSignalr = string.Format("OpenChildItems{0}", Level + 1);

            MessagingCenter.Subscribe<ItemViewModel>(this, messageSignalr, parentItem =>
            {
                var navigation = GetNavigation.Invoke();

                // Skips the push when the stack is empty or a page at the child level is already
                // there, so a repeated message does not stack a second child page.
                if(stackEmptyOrContainsDesiredLevel(navigation))
                {
                    return;
                }

                var itemList = getChildrenItemTypes(processViewModel, parentItem);

                // Exactly one matching child type opens its items page directly at the next level;
                // any other count, including zero, falls back to the general items page.
                if (itemList.Count == 1)
                {
                    var child = itemList.First();

                    var type = new ProcessPositionType { Id = child.Key, Name = child.Key };

                    var processPositionsTypeViewModel = new ProcessPositionsTypeViewModel(processViewModel, type, child.Value, parentItem) { CellarRuleList = child.Value.CellarRuleList, Level = Level + 1 };

                    navigation.SmartPush(new ItemsPage(processPositionsTypeViewModel, true), true);
                }
                else
                {
                    navigation.SmartPush(new BaseItemsPage(processViewModel, parentItem), true);
                }
            });
        }

        private static List<KeyValuePair<string, ProcessItemProperties>> getChildrenItemTypes(ProcessViewModel processViewModel, ItemViewModel parentItem)
        {
            return processViewModel.ProcessItemProperties.Where(itemProperties =>
                    !string.IsNullOrWhiteSpace(itemProperties.Value.ParentItemType) &&
                        parentItem.Type == itemProperties.Value.ParentItemType).ToList();
        }

        public void SubscribeParentToRereadEvents(ProcessPositionsTypeViewModel processPositionsTypeViewModel)
        {
            var itemChildMessage = string.Format("SendMessageRereadParentItem{0}", HierarchyPageType);

            MessagingCenter.Subscribe<ItemViewModel>(this, itemChildMessage, itemViewModel =>
            {
                // Finds the sender's parent in this view model's collection; a child whose parent
                // is not listed here is ignored.
                var itemParent = processPositionsTypeViewModel.ItemCollection.FirstOrDefault(item => item.Id.CompareEx(itemViewModel.ParentItemId));

                if(itemParent == null)
                {
                    return;
                }

                // Forwards to subscribers keyed by the parent's type, for example a parent of type
                // X is sent as RereadParentItemX.
                var sendMessageChild = string.Format("RereadParentItem{0}", itemParent.Type);

                MessagingCenter.Send(itemParent, sendMessageChild);
            });
        }

        public void UnubscribeParentToRereadEvents(ItemsPage itemsPage)
        {
            // Built the same way as in the subscribe method, so HierarchyPageType must stay
            // unchanged between the two calls.
            var itemChildMessage = string.Format("SendMessageRereadParentItem{0}", HierarchyPageType);

            // Unsubscribes with this object, the same subscriber the subscription above used.
            MessagingCenter.Unsubscribe<ItemViewModel>(this, itemChildMessage);
        }
        
        private bool stackEmptyOrContainsDesiredLevel(INavigation navigation)
        {
            return !navigation.NavigationStack.Any() || navigation.NavigationStack.Any(page =>
                {
                    var hierarchyPage = page as IHierarchyPage;

                    return hierarchyPage != null && hierarchyPage.HierarchyNavigation.Level == Level + 1;
                });
        }
    }
}
