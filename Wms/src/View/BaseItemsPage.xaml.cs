/*
 * Builds a tabbed page of item lists for one process, with one ItemsPage tab per item type in the
 * view model's ProcessItemProperties. One constructor takes the top-level types, those with no
 * ParentItemType, sorted by SortOrder then Name. The other takes the types whose ParentItemType
 * equals a parent item's Type, gives their view models the parent's level plus one, and may add an
 * Edit button that sends OpenItem for the parent. Level is read from the first tab's view model,
 * and HierarchyNavigation is built from it once the tabs exist.
 */
using System;
using System.Linq;
using Common.Core.Tools;
using Common.Core.View;
using Common.Core.ViewModel;
using Wms.Model;
using Wms.Resources;
using Wms.Tools;
using Wms.ViewModel;
using Xamarin.Forms;
using Messages = Wms.Tools.Messages;

namespace Wms.View
{
    /// <summary>
    /// Base items page.
    /// </summary>
	public partial class BaseItemsPage : BaseItemsPageXaml, IHierarchyPage
	{
		private bool _pendingToReread;

		/// <summary>
		/// Takes the first tab's ProcessPositionsTypeViewModel.Level, or 1 when there are no tabs;
		/// the first tab's BindingContext must be that view model type.
		/// </summary>
		public int Level
		{
			get
			{
				var page = Children.FirstOrDefault();
				var firstPage = (ProcessPositionsTypeViewModel)page?.BindingContext;
				return firstPage?.Level ?? 1;
			}
		}

		#region constructor

		public BaseItemsPage(ProcessViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
            
			// Ties on SortOrder are broken by Name, so SortOrder 1 "B" comes before SortOrder 2
			// "A", and "A" before "B" when both have SortOrder 1.
			foreach (var itemProperties in viewModel.ProcessItemProperties
				.Where(itemProperties => string.IsNullOrWhiteSpace(itemProperties.Value.ParentItemType)).OrderBy(item => item.Value.SortOrder).ThenBy(item => item.Value.Name))
			{
                var itemName = itemProperties.Value.Name;
                // Id and Name are both the dictionary key; the readable name goes to the tab Title
                // instead.
                var processPositionTypeModel = new ProcessPositionType
                {
                    Id = itemProperties.Key,
                    Name = itemProperties.Key
                };

                var processPositionTypeViewModel = new ProcessPositionsTypeViewModel(viewModel, processPositionTypeModel, itemProperties.Value)
                {
                    CellarRuleList = itemProperties.Value.CellarRuleList
                };
					
				// The title falls back to the key when the name is blank; icons are set only on
				// iOS, from TabImages for the key or else "tabsample.png".
				var itemsPage = new ItemsPage(processPositionTypeViewModel)
				{
					Title = string.IsNullOrWhiteSpace(itemName) ? itemProperties.Key : itemName,
					Icon = Device.RuntimePlatform == Device.iOS ?  viewModel.TabImages.ContainsKey(itemProperties.Key) ? viewModel.TabImages[itemProperties.Key] : "tabsample.png" : string.Empty
				};

				Children.Add(itemsPage);
			}

			CurrentPage = Children.FirstOrDefault();

			HierarchyNavigation = new HierarchyNavigation(() => Navigation, Level);
		}

		public BaseItemsPage(ProcessViewModel viewModel, ItemViewModel parentItem)
			: base(viewModel)
		{
			InitializeComponent();

			Title = parentItem.Title;

			// Matches Type exactly with ==, and the child tabs keep the dictionary's order,
			// without the sorting used for top-level tabs.
			foreach (var itemProperties in viewModel.ProcessItemProperties
				.Where(itemProperties => itemProperties.Value.ParentItemType == parentItem.Type))
			{
				var itemName = itemProperties.Value.Name;

				// A parent at level 1 gives tabs at level 2, so this page's Level is 2.
				var processPositionsTypeViewModel = new ProcessPositionsTypeViewModel(viewModel, new ProcessPositionType() 
				{ Id = itemProperties.Key, Name = itemProperties.Key }, itemProperties.Value, parentItem) { Level = parentItem.Level + 1 };

				var itemsPage = new ItemsPage(processPositionsTypeViewModel)
				{
					Title = string.IsNullOrWhiteSpace(itemName) ? itemProperties.Key : itemName,
                    Icon = Device.RuntimePlatform == Device.iOS ?  viewModel.TabImages.ContainsKey(itemProperties.Key) ? viewModel.TabImages[itemProperties.Key] : "tabsample.png" : string.Empty
				};

				Children.Add(itemsPage);
			}

			CurrentPage = Children.FirstOrDefault();

			// Set after the tabs are added, as above, so deeper levels find this page's level.
			HierarchyNavigation = new HierarchyNavigation(() => Navigation, Level);

			// The Edit button is added only when ChildrenOpeningType matches "C" by
			// Text.CompareEx; it sends OpenItem with the parent item as the sender.
			if (Text.CompareEx(parentItem.ChildrenOpeningType, "C"))
			{ 
                ToolbarItems.Add(
                    new ToolbarItem
                    {
                        Text = WmsResources.Edit,
                        Icon = "newhub.png",
                        Command = new Command(() => 
                        { 
                            MessagingCenter.Send(parentItem, Messages.OpenItem);
                        })
                    });
			}
        }

		#endregion

		#region public properties

		/// <summary>
		/// Holds a function that returns Navigation, so each use reads the page's current
		/// navigation together with this page's Level.
		/// </summary>
		public HierarchyNavigation HierarchyNavigation { get; set; }

		#endregion
    }



    /// <summary>
    /// Closes the generic BaseTabbedPage over ProcessViewModel so that the partial page has a
    /// non-generic base class.
    /// </summary>
    public class BaseItemsPageXaml : BaseTabbedPage<ProcessViewModel>
    {

        public BaseItemsPageXaml(ProcessViewModel viewModel) : base(viewModel)
        {
        }
    }

}
