/*
 * Shows the feed of one hub list, bound to a HubListViewModel through the XAML base class. Both
 * constructors run initialize, which loads the XAML, adds a Notifications toolbar item and, in
 * some cases, a More item, and subscribes to "ListEdited" so the feed is re-read; the finalizer
 * removes that subscription. Once loaded, the page refreshes the list elements. Each toolbar
 * handler shows an action sheet and acts only if the returned string equals one it offered.
 */
using System;
using System.Collections.Generic;
using Common.Core;
using FrazzApps.Xamarin.AnalyticsConnector;
using Belralio.Controls;
using Belralio.ViewModel;
using Xamarin.Forms;
using Plugin.Share;
using Common.Core.ViewModel;
using BelralioResources = Belralio.Resources.BelralioResources;
using Common.Core.Helpers;

namespace Belralio.View
{

	public partial class HubListFeedPage : HubListFeedPageXaml
	{
		/// <summary>
		/// A new one-item list is built on every read.
		/// </summary>
		protected override List<TipInfo> Tips
		{
			get
			{
				return new List<TipInfo>
				{
					new TipInfo
					{
						Title = BelralioResources.NotificationsCaps,
						Description = BelralioResources.DescriptionNotification
					}
				};
			}
		}

		public HubListFeedPage()
		{
			initialize();
		}

		public HubListFeedPage(HubListViewModel listViewModel) : base(listViewModel)
		{
			initialize();
		}

		~HubListFeedPage()
		{
			MessagingCenter.Unsubscribe<ApplicationBase>(this, "ListEdited");
		}

		/// <summary>
		/// Tags tracked events with the list id.
		/// </summary>
		protected override Dictionary<string, string> GetTrackMetadata() => new Dictionary<string, string>
		{
			{ "listid", Convert.ToString(ViewModel.Id) }
		};

		/// <summary>
		/// async void, so callers cannot await the refresh; it starts after the base load logic.
		/// </summary>
		protected override async void OnLoaded()
		{
			base.OnLoaded();
			await ViewModel.RefreshElements();
		}

		/// <summary>
		/// The toolbar items are built once here, so their options reflect the view model's state
		/// at construction.
		/// </summary>
		void initialize()
		{
			InitializeComponent();
			addNotificationsButton();
			addMoreButton();
			MessagingCenter.Subscribe<ApplicationBase>(this, "ListEdited", async sender => await ViewModel.ReReadFeed());
		}

		void addNotificationsButton()
		{
			var addNotificationsButton = new ToolbarItem
			{
				Text = "Notifications",
				Icon = "notifications.png",
				Order = ToolbarItemOrder.Secondary,
				Priority = 1
			};


			addNotificationsButton.Clicked += async delegate
			{
				// The label is computed per click from the current subscription state and reused
				// below, so only choosing it toggles; Cancel or dismissal does nothing.
				string showNotificationsAction = ViewModel.IsNotificationSubscribed ?
					$"{BelralioResources.DoNot} {BelralioResources.ReceiveLowerCase} {BelralioResources.NotificationsLowerCase}" :
					$"{BelralioResources.Receive} {BelralioResources.NotificationsLowerCase}";
				
				var action = await DisplayActionSheet(
					BelralioResources.MakeChoice, 
					BelralioResources.Cancel, 
					null, 
					showNotificationsAction);

				if (action == showNotificationsAction)
				{
					await ViewModel.ChangeNotificationsSubscriptionState();
				}
			};

			ToolbarItems.Add(addNotificationsButton);
		}

		void addMoreButton()
		{
			// More appears if Source is not "C" or a widget id exists; Source "C" with an empty id
			// gets no button.
			var isDefaultList = ViewModel.Source != "C";
			var hasConfigurationWidget = !string.IsNullOrEmpty(ViewModel.ConfigurationWidgetId);
			if(!isDefaultList && !hasConfigurationWidget)
			{
				return;
			}

			var moreButton = new ToolbarItem
			{
				BindingContext = ViewModel,
				Text = "More",
				Icon = "more.png",
				Order = ToolbarItemOrder.Secondary,
				Priority = 2
			};

			moreButton.Clicked += async delegate
			{
				string configCustomListRulesAction = BelralioResources.HubListConfig;
				string editListAction = BelralioResources.CorrectList;

				// Holds one or two entries depending on the two flags.
				var actions = new List<string>();
				if(hasConfigurationWidget)
				{
				    actions.Add(configCustomListRulesAction);
				}
				if(isDefaultList)
				{
					actions.Add(editListAction);
				}
			    var action = await DisplayActionSheet(
					BelralioResources.MakeChoice, 
					BelralioResources.Cancel, 
					null,
				    actions.ToArray());

				if(action == editListAction)
				{
					var editPage = new EditListPage(ViewModel);

					// Only on iOS does the modal edit page get an explicit cancel button.
					if (Device.RuntimePlatform == Device.iOS)
					{
						editPage.AddCancelButton();
					}

					await Navigation.PushModalAsync(editPage.WithinNavigationPage());
				}
                else if (action == configCustomListRulesAction)
                {
                    await CrossShare.Current.OpenBrowser(ViewModel.ConfigurationWidgetId.GetWidgetUrl());
                }
			};

			ToolbarItems.Add(moreButton);
		}
	}

	/// <summary>
	/// Non-generic base that passes the view model through to the generic page base.
	/// </summary>
	public class HubListFeedPageXaml : BelralioContentPageBase<HubListViewModel>
	{
		public HubListFeedPageXaml()
		{
			
		}

		public HubListFeedPageXaml(HubListViewModel listViewModel) : base(listViewModel)
		{
		}
	}
}
