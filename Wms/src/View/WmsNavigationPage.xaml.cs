/*
 * Runs the app's master/detail shell: the constructor subscribes to MessagingCenter messages that
 * open process pages, process tab pages, settings, item lists, process editors and Belralio
 * profile, chats and feed pages. SetDetailPage builds the first detail page from the last saved
 * process type and name. SetMasterPage picks the menu page for the platform. OpenChannel and
 * OpenHashtag push their pages unless an identical page is already on top. UnsubscribeFromMessages
 * removes every subscription and also runs from the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Factory;
using Common.Core.Tools;
using Common.Core.ViewModel;
using Belralio.Factory;
using Belralio.Model;
using Belralio.View;
using Belralio.ViewModel;
using Belralio.ViewModels;
using Wms.Helpers;
using Wms.Model;
using Wms.Resources;
using Wms.Tools;
using Wms.View.Settings;
using Wms.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EditMode = Wms.Helpers.Settings.EditMode;
using Messages = Wms.Tools.Messages;

namespace Wms.View
{
    public partial class WmsNavigationPage : ISubscriber
    {
        /// <summary>
        /// Stays true until the awaited InitHelper.Init in OnAppearing has finished, so the init
        /// runs on the first appearance only.
        /// </summary>
        private bool _firstAppearing = true;
        /// <summary>
        /// Each read asks the factory again for the current channel's view model and sets its user
        /// model, so every profile page opened gets freshly prepared state.
        /// </summary>
        private ProfileViewModel _profileViewModel
        {
            get
            {
                var profileViewModel = DependencyService.Get<IProfileViewModelFactory>().GetViewModel(Belralio.Settings.CurrentChannelCode);
                profileViewModel.SetUserModel(Belralio.Settings.CurrentChannel);
                return profileViewModel;
            }
        }

        
        /// <summary>
        /// The markup and the base navigation setup run before any subscription, so every handler
        /// can rely on Detail existing.
        /// </summary>
        public WmsNavigationPage()
        {
            InitializeComponent();
            InitNavigationPage();

            // Navigation is locked before the duplicate check. If a ProcessPage with an equal
            // TitleText is already on the stack, navigationPage only releases the lock.
            MessagingCenter.Subscribe<ApplicationBase, ProcessesViewModel>(this, Messages.ProcessesOpen, (menu, selectedProcess) =>
            {
                Detail.Navigation.LockNavigation();

                ProcessPage processPage = new ProcessPage(selectedProcess);
                bool isProcessPageExists = Detail.Navigation.NavigationStack.Any(p => p is ProcessPage page && page.ViewModel.TitleText.CompareEx(processPage.ViewModel.TitleText));

                navigationPage(processPage, null, isProcessPageExists);
            }, null);

            // Only the dictionary's first entry is used: its value list and key go to
            // BaseProcessPage, and the duplicate check compares page titles.
            MessagingCenter.Subscribe<ApplicationBase, Dictionary<string, List<ProcessesViewModel>>>(this, Messages.ProcessesTabsOpen, (menu, processesViewModelCollection) =>
            {
                var firstViewModels = processesViewModelCollection.FirstOrDefault();

                Detail.Navigation.LockNavigation();

                var baseProcessPage = new BaseProcessPage(firstViewModels.Value, firstViewModels.Key);
                bool isBaseProcessPageExists = Detail.Navigation.NavigationStack
                    .Any(p => p is BaseProcessPage page && page.Title.CompareEx(baseProcessPage.Title));

                navigationPage(null, baseProcessPage, isBaseProcessPageExists);
            }, null);

            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.OpenSettings, menu =>
            {
                // Closes the menu before pushing a new settings page on the detail stack.
                IsPresented = false;
                Detail.Navigation.SmartPush(new BaseSettingsPage());
            }, null);

            MessagingCenter.Subscribe<ProcessViewModel>(this, Messages.OpenProcess, processViewModel =>
            {
                // Keeps only item types with a blank ParentItemType. When ProcessItemProperties is
                // null, itemsProperties is null, the count test is false and the else branch runs.
                var itemsProperties = processViewModel.ProcessItemProperties?.Where(itemProperties => string.IsNullOrWhiteSpace(itemProperties.Value.ParentItemType))
                    .ToList();

                // Example: keys A (no parent) and B (parent A) leave one top-level entry, so
                // ItemsPage opens for A. Zero or several top-level entries open BaseItemsPage.
                if (itemsProperties?.Count == 1)
                {
                    var itemProperties = itemsProperties.FirstOrDefault();
                    // The dictionary key serves as both the Id and the Name of the position type.
                    var itemPositionType = new ProcessPositionType
                    {
                        Id = itemProperties.Key,
                        Name = itemProperties.Key
                    };

                    var itemViewModel = new ProcessPositionsTypeViewModel(processViewModel, itemPositionType, itemProperties.Value)
                    {
                        CellarRuleList = itemProperties.Value.CellarRuleList
                    };
                    Detail.Navigation.SmartPush(new ItemsPage(itemViewModel));
                }
                else
                {
                    Detail.Navigation.SmartPush(new BaseItemsPage(processViewModel));
                }
            }, null);

            MessagingCenter.Subscribe<ProcessViewModel>(this, Messages.EditProcess, processViewModel =>
            {
                // A read-only process opens in View mode and any other in Edit mode, set before
                // the page is built.
                processViewModel.EditMode = processViewModel.IsReadOnly ? EditMode.View : EditMode.Edit;
                Detail.Navigation.SmartPush(new ProcessEditPage(processViewModel));
            }, null);

            //subscribing Belralio pages (profile, chats, hub)
            menuSubscribe(Messages.OpenBelralioProfilePage, () => new ProfilePage(_profileViewModel));
            // Factories are passed instead of pages, so a new page is created each time the
            // message arrives.
            menuSubscribe(Messages.OpenBelralioChatsPage, () => new ChatsPage());
            menuSubscribe(Messages.OpenBelralioFeedPage, () => new HubFeedPage());
        }

        /// <summary>
        /// Expects the caller to have locked navigation already. Exactly one of processPage and
        /// baseProcessPage is given, and a null baseProcessPage selects the ProcessPage path. Every
        /// path ends by calling UnLockNavigation with 500.
        /// </summary>
        private void navigationPage(ProcessPage processPage, BaseProcessPage baseProcessPage, bool isProcessPageExists)
        {
            if (isProcessPageExists)
            {
                Detail.Navigation.UnLockNavigation(500);
                return;
            }

            var isProcessPage = baseProcessPage == null;

            IsPresented = false;

            if (Device.RuntimePlatform == Device.iOS)
            {
                if (isProcessPage)
                {
                    // On iOS the whole Detail is replaced by a new navigation page wrapping the
                    // new page.
                    Detail = processPage.WithinNavigationPage();
                    NavigateToPage(processPage);
                }
                else
                {
                    Detail = baseProcessPage.WithinNavigationPage();
                    NavigateToPage(baseProcessPage);
                }
            }
            else
            {
                // On other platforms the new page is inserted before the current root, so it
                // becomes first in the stack before SmartPopToRoot. For example, [Root, X, Y]
                // becomes [New, Root, X, Y] and then pops back toward New.
                Page rootPage = Detail.Navigation.NavigationStack.FirstOrDefault();
                if (isProcessPage)
                    Detail.Navigation.InsertPageBefore(processPage, rootPage);
                else
                    Detail.Navigation.InsertPageBefore(baseProcessPage, rootPage);
                Detail.Navigation.SmartPopToRoot();
            }

            Detail.Navigation.UnLockNavigation(500);
        }

        /// <summary>
        /// An async void method, so callers do not wait for it. The iOS icon clearing runs on every
        /// appearance, before the first-appearance check.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
                await PositionIconHelper.ClearAll();

            if (_firstAppearing == false)
                return;

            await Common.Core.Helpers.InitHelper.Init();

            // The flag is cleared only after Init completes, so an appearance during a
            // still-running Init passes the check and calls Init again.
            _firstAppearing = false;
        }

        public override void SetMasterPage()
        {
            // iOS gets a WhiteMenuPage with an icon and padding, and other platforms get a
            // MenuPage. This is why menuSubscribe listens to both sender types.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Master = new WhiteMenuPage
                {
                    Title = WmsResources.Menu,
                    Icon = new FileImageSource { File = "humburger.png" },
                    Padding = DefaultValues.DefaultThickness
                };
            }
            else
            {
                Master = new MenuPage
                {
                    Title = WmsResources.Menu
                };
            } 
        }

        public override void SetDetailPage()
        {
            getDetailPage();
        }        

        protected override async Task OpenChannel(string channelCode)
        {
            // Returns early when the top page is already a channel page with the same code, so it
            // is not pushed twice.
            var openedChannelPage = Detail.Navigation.NavigationStack.LastOrDefault() as BaseContentPage<ChannelViewModel>;
            if (openedChannelPage?.ViewModel != null && openedChannelPage.ViewModel.Code.CompareEx(channelCode))
                return;

            var channelViewModel = DependencyService.Get<IChannelViewModelFactory>().GetViewModel(channelCode);
            // Details are loaded only when the view model has no Name yet.
            if (string.IsNullOrEmpty(channelViewModel.Name))
            {
                await channelViewModel.LoadDetails();
            }

            // The page is pushed only when no available channel's Code equals the upper-cased
            // channelCode. The push is queued on the main thread and is not awaited by this
            // method.
            if (Belralio.Settings.Properties.AvailableChannels?.Find(userChannel => userChannel.Code == channelCode.ToUpper()) == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Detail.Navigation.PushAsync(new ChannelPage(channelViewModel));
                });
            }
        }

        protected override async Task OpenHashtag(string hashtagCode)
        {
            if (!string.IsNullOrEmpty(hashtagCode))
            {
                // The trimmed code is what gets compared and searched, so for example " abc "
                // becomes "#abc".
                hashtagCode = hashtagCode.Trim();
            }

            var openedHashtagPage = Detail.Navigation.NavigationStack.LastOrDefault() as SearchHubPage;
            if (openedHashtagPage?.ViewModel != null && openedHashtagPage.ViewModel.SearchString.CompareEx($"#{hashtagCode}"))
                return;

            var searchHubPage = new SearchHubPage();
            // The search starts before the page is pushed.
            searchHubPage.Search($"#{hashtagCode}");            

            // The awaited Task only queues the push, so the method can return before the page is
            // shown.
            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Detail.Navigation.PushAsync(searchHubPage);
                });
            });
        }        

        /// <summary>
        /// Chooses detail content from App.AvailableTypes and the saved LastProcessType and
        /// LastProcessName. More than one match gives a tabbed BaseProcessPage. Exactly one gives a
        /// ProcessPage. None gives a ProcessPage over an empty placeholder.
        /// </summary>
        private void getDetailPage()
        {
            var selectedTypes = new List<ProcessType>();
            var menuGroup = string.Empty;
            if (App.AvailableTypes != null)
            {
                var lastProcessType = Helpers.Settings.LastProcessType;
                var lastProcessName = Helpers.Settings.LastProcessName;
                var availableTypes = App.AvailableTypes;
                // A non-numeric value fails to parse and leaves 0, so it follows the same Id/Name
                // path as "0".
                int.TryParse(lastProcessType, out int intProcessType);
                // A non-zero number is read as a SortOrder inside the menu group named by
                // LastProcessName. For example, "3" with "Inbound" collects every type in group
                // "Inbound" whose SortOrder is 3.
                if (intProcessType != 0)
                {
                    menuGroup = lastProcessName;
                    foreach (var item in availableTypes)
                    {
                        if (item.MenuGroup.CompareEx(lastProcessName) && intProcessType == item.ProcessProperties.SortOrder)
                        {
                            selectedTypes.Add(item);
                        }
                    }
                }
                else
                {
                    // The lookup needs both Id and Name to match, and it falls back to the first
                    // available type when nothing matches.
                    var selectedType = availableTypes.Select(p => p).FirstOrDefault(p => p.Id.CompareEx(lastProcessType) && p.Name.CompareEx(lastProcessName));
                    selectedTypes.Add(selectedType ?? availableTypes.Select(p => p).FirstOrDefault());
                }
            }

            if (selectedTypes.Count > 1)
            {
                var processesViewModel = new List<ProcessesViewModel>();
                foreach (ProcessType item in selectedTypes)
                {
                    var processViewModel = new ProcessesViewModel(item.Name, item.Id)
                    {
                        ProcessProperties = item.ProcessProperties,
                        ShowMultiChoiceButtons = item.ProcessProperties.AccessParams?.DefaultMultiChoiceEnableState ?? false,
                        ProcessItemProperties = item.ProcessItemProperties,
                        OpenType = item.OpenType,
                        CellarRuleList = item.CellarRuleList
                    };
                    processesViewModel.Add(processViewModel);
                }
                Detail = new BaseProcessPage(processesViewModel, menuGroup).WithinNavigationPage(false);
            }
            else
            {
                ProcessesViewModel processViewModel = null;
                // The count is 0 when AvailableTypes is null or the SortOrder search matched
                // nothing, and then the placeholder below is built.
                if (selectedTypes.Count == 1)
                {
                    var selectedType = selectedTypes.FirstOrDefault();
                    // When the fallback found no types at all, the list holds one null entry, and
                    // processViewModel stays null.
                    if (selectedType != null)
                    {
                        processViewModel = new ProcessesViewModel(selectedType.Name, selectedType.Id)
                        {
                            ProcessProperties = selectedType.ProcessProperties,
                            ShowMultiChoiceButtons = selectedType.ProcessProperties.AccessParams?.DefaultMultiChoiceEnableState ?? false,
                            ProcessItemProperties = selectedType.ProcessItemProperties,
                            OpenType = selectedType.OpenType,
                            CellarRuleList = selectedType.CellarRuleList
                        };
                    }
                }
                else
                {
                    var processType = Helpers.Settings.LastProcessType;
                    // The placeholder uses the saved name and type with empty fields and item
                    // properties, so the page has non-null collections.
                    processViewModel = new ProcessesViewModel(Helpers.Settings.LastProcessName, processType)
                    {
                        ProcessProperties = new ProcessProperties { Fields = new List<ContentField>() },
                        ShowMultiChoiceButtons = false,
                        ProcessItemProperties = new Dictionary<string, ProcessItemProperties>()
                    };
                }

                Detail = new ProcessPage(processViewModel).WithinNavigationPage(true);
            }
        }

        /// <summary>
        /// Subscribes the same handler for both menu page types, since the master may be either
        /// one. The page factory runs once per message.
        /// </summary>
        private void menuSubscribe(string message, Func<Page> page)
        {
            MessagingCenter.Subscribe<MenuPage>(this, message, (menu) =>
            {
                NavigateToPage(page());
            });

            MessagingCenter.Subscribe<WhiteMenuPage>(this, message, (menu) =>
            {
                NavigateToPage(page());
            });
        }

        /// <summary>
        /// The finalizer releases the subscriptions if UnsubscribeFromMessages was not called
        /// earlier.
        /// </summary>
        ~WmsNavigationPage()
        {
            UnsubscribeFromMessages();
        }

        /// <summary>
        /// Mirrors every subscription made in the constructor and in menuSubscribe, including both
        /// menu sender types. A new subscription needs its matching removal added here.
        /// </summary>
        public void UnsubscribeFromMessages()
        {            
            MessagingCenter.Unsubscribe<ApplicationBase, ProcessesViewModel>(this, Messages.ProcessesOpen);
            MessagingCenter.Unsubscribe<ApplicationBase, Dictionary<string, List<ProcessesViewModel>>>(this, Messages.ProcessesTabsOpen);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.OpenSettings);
            MessagingCenter.Unsubscribe<ProcessViewModel>(this, Messages.EditProcess);
            MessagingCenter.Unsubscribe<ProcessViewModel>(this, Messages.OpenProcess);
            MessagingCenter.Unsubscribe<MenuPage>(this, Messages.OpenBelralioProfilePage);
            MessagingCenter.Unsubscribe<MenuPage>(this, Messages.OpenBelralioChatsPage);
            MessagingCenter.Unsubscribe<MenuPage>(this, Messages.OpenBelralioFeedPage);            
            MessagingCenter.Unsubscribe<WhiteMenuPage>(this, Messages.OpenBelralioProfilePage);
            MessagingCenter.Unsubscribe<WhiteMenuPage>(this, Messages.OpenBelralioChatsPage);
            MessagingCenter.Unsubscribe<WhiteMenuPage>(this, Messages.OpenBelralioFeedPage);
        }

        /// <summary>
        /// Returning true marks the back press as handled. iOS returns false and keeps the default
        /// behaviour, while all other platforms end with true.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                return false;
            }

            if (Device.RuntimePlatform == Device.UWP)
            {
                // On UWP the top page of this page's own stack is expected to be a
                // NavigationPageBase, and its Detail is the page whose stack is popped.
                var hubPage = (Navigation.NavigationStack.LastOrDefault() as NavigationPageBase)?.Detail;
                if (hubPage == null)
                {
                    return false;
                }

                // With a single page left, the press is consumed without popping, so the root page
                // stays.
                if (hubPage.Navigation.NavigationStack.Count == 1)
                {
                    return true;
                }

                hubPage.Navigation.SmartPop();
            }
            return true;
        }
    }
}
