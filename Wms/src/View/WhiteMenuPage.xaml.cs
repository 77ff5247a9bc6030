/*
 * Builds the main menu: it loads menu items from shared storage, sorts them by sort order and
 * groups them into collapsible groups whose expanded state is kept in settings. Tapping an item
 * records it as the last process, builds a processes view model from its properties and sends that
 * view model through the messaging center. The settings, feed, chat and profile buttons also send
 * messages. A shared tap timestamp drops selections made within 500 ms of the last open.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Wms.Helpers;
using Wms.Tools;
using Wms.Model;
using Wms.ViewModel;
using Common.Core.ViewModel;
using Common.Core.Tools;
using FFImageLoading.Transformations;
using FFImageLoading.Forms;
using Common.Core.Controls;
using Common.Core;
using Belralio.Controls;
using MR.Gestures;
using Messages = Wms.Tools.Messages;

namespace Wms.View
{
	public partial class WhiteMenuPage : WhiteMenuPageXaml
	{
		/// <summary>
		/// Starts at construction time and is reset after each open, so a selection 300 ms after
		/// either is ignored.
		/// </summary>
		public DateTime DateTimeTap { get; set; } = DateTime.Now;
		private readonly ObservableCollectionFast<HideableNamedGroup<WmsMenuItem>> _menuItems = new ObservableCollectionFast<HideableNamedGroup<WmsMenuItem>>();

		public WhiteMenuPage()
		{
			InitializeComponent();
			initializeMenuButtons();
		}

		protected void OpenSettings(object sender, EventArgs e)
		{
			MessagingCenter.Send(ApplicationBase.Current, Messages.OpenSettings);
		}

		protected void Exit(object sender, EventArgs e)
		{
			LogoutUser();
		}

		/// <summary>
		/// Being async void, this returns to the constructor before the items arrive. On a
		/// non-success response no groups are added.
		/// </summary>
		private async void initializeMenuButtons()
		{
			var result = await MvvmHelper.ExecuteNetTryCatch(() => SharedDataStorage.GetMenuItems());
			if (result.Type == ResponseType.Success)
			{
				// Sorting before grouping works because GroupBy keeps the first-appearance order
				// of keys and the order within each group, so both follow SortOrder.
				_menuItems.AddRange(result.Data.OrderBy(x => x.ProcessProperties.SortOrder).GroupBy(type => type.MenuGroup).Select(types =>
				{
					var visualGroup = new HideableNamedGroup<WmsMenuItem>(new List<WmsMenuItem>())
					{
						Name = types.Key,
						IsMinimized = !Helpers.Settings.MaximazedMenu.Contains(types.Key)
					};
					visualGroup.MinimizationChanged += (sender, args) =>
					{
						if (args.IsMinimized)
						{
							Helpers.Settings.MaximazedMenu.Remove(visualGroup.Name);
						}
						else
						{
							Helpers.Settings.MaximazedMenu.Add(visualGroup.Name);
						}
						// The self-assignment calls the setter after the in-place change; Add and
						// Remove alone only go through the getter.
						Helpers.Settings.MaximazedMenu = Helpers.Settings.MaximazedMenu;
					};
					visualGroup.AddRange(types.Select(availableType => new WmsMenuItem
					{
						Text = availableType.Name,
						IconUrl = availableType.MenuImage,
						Type = availableType.Id,
						TapCommand = new Command(p =>
						{
							Helpers.Settings.LastProcessName = availableType.Name;
							Helpers.Settings.LastProcessType = availableType.Id;
							var processesViewModel = new ProcessesViewModel(availableType.Name, availableType.Id)
							{
								ProcessProperties = availableType.ProcessProperties,
								ShowMultiChoiceButtons = availableType.ProcessProperties.AccessParams.DefaultMultiChoiceEnableState,
								ProcessItemProperties = availableType.ProcessItemProperties,
								OpenType = availableType.OpenType,
								CellarRuleList = availableType.CellarRuleList
							};
							MessagingCenter.Send(ApplicationBase.Current, Messages.ProcessesOpen, processesViewModel);
							// Set only after an item opens, so the 500 ms window counts from the
							// last open, not the last selection.
							DateTimeTap = DateTime.Now;
						})
					}));
					return visualGroup;
				}));

			}
		}

		private void openFeedPage(object sender, EventArgs e)
		{
			openPage(Messages.OpenBelralioFeedPage);
		}

		private void openChatPage(object sender, EventArgs args)
		{
			openPage(Messages.OpenBelralioChatsPage);
		}

		private void openProfileMenuPage(object sender, EventArgs args)
		{
			openPage(Messages.OpenBelralioProfilePage);
		}

		/// <summary>
		/// The page is the sender here, whereas OpenSettings sends from ApplicationBase.Current, so
		/// subscribers must match each sender type.
		/// </summary>
		private void openPage(string message)
		{
			MessagingCenter.Send(this, message);
		}

		class WmsMenuItem
		{
			public string Text { get; set; }
			public string IconUrl { get; set; }
			public string Type { get; set; }
			public Command TapCommand { get; set; }
		}

		private void onMenuItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			// Clearing the selection lets the same item be tapped again; a repeated selection
			// would otherwise raise no event. An ignored tap clears it too.
			Menu.SelectedItem = null;
			//защита от спама:
			if ((DateTime.Now - DateTimeTap).TotalMilliseconds < 500)
			{
				return;
			}
			(args.SelectedItem as WmsMenuItem)?.TapCommand?.Execute(null);
		}
	}
}
