/*
 * Keeps the profile's view-model elements up to date and routes to related pages. The elements are
 * refreshed once when the page loads, and again whenever the app sends a "HubAdded" message. On
 * iOS that message only sets a flag, and the refresh then runs the next time the page appears; on
 * other platforms it runs at once. View-model events and an optional toolbar item push the
 * favorites, notifications and new-post pages on the main thread.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Belralio.ViewModel;
using Belralio.Resources;
using Common.Core;
using Common.Core.ViewModel;

namespace Belralio.View
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ProfilePage : ProfilePageXaml
	{
		/// <summary>
		/// Set by the HubAdded handler on iOS and cleared in OnAppearing once the deferred refresh
		/// has finished.
		/// </summary>
		bool _pendingToRefresh;

		public ProfilePage(ProfileViewModel profileViewModel):base(profileViewModel)
		{
			initializeProfilePage();
		}

        override protected async void OnAppearing()
        {
			// The deferred refresh is awaited before base.OnAppearing runs.
			if (_pendingToRefresh)
			{
				await ViewModel.RefreshElements();
				_pendingToRefresh = false;
			}

			base.OnAppearing();
        }

        override protected async void OnLoaded()
        {
			base.OnLoaded();
			await ViewModel.RefreshElements();
        }

        protected override List<MainBaseContentPage.TipInfo> Tips
        {
            get
            {
                return new List<MainBaseContentPage.TipInfo>
                {
                    new MainBaseContentPage.TipInfo{Title=BelralioResources.YourSubscriptionsCaps,Description=BelralioResources.YourSubscriptionsInfo},
                    new MainBaseContentPage.TipInfo{Title=BelralioResources.FavoritesCaps,Description=BelralioResources.FavoritesInfo},
                    new MainBaseContentPage.TipInfo{Title=BelralioResources.ProfilePhoto, Description=BelralioResources.ProfilePhotoInfo},
                    new MainBaseContentPage.TipInfo{Title=BelralioResources.WritePostCaps,Description=BelralioResources.WritePostInfo},
                };
            }
        }

        protected override string TipsKey
        {
            get
            {
				return "profilepage";
            }
        }

		protected virtual async void FavoritesTapped(object sender, EventArgs e) 
		{
			Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(new FavoritesHubFeedPage()));
		}

		protected virtual async void NotificationsTapped(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(new NotificationsPage()));
		}
      
        void initializeProfilePage()
		{
			// These handlers pass null for sender and args, which the tapped methods never read.
			ViewModel.OpenFavorites += () => FavoritesTapped(null, null);
			ViewModel.OpenNotifications += () => NotificationsTapped(null, null);

			InitializeComponent();

            // A message that arrives before HasInitialized is set is dropped, not deferred,
            // because the flag is left unset in that case.
            MessagingCenter.Subscribe<ApplicationBase>(this, "HubAdded", async (app)=> 
            {
                if (!HasInitialized)
                    return;
                
                if (Device.RuntimePlatform == Device.iOS)
				{
					_pendingToRefresh = true;
				}
				else
				{
					await ViewModel.RefreshElements();
				}
			});

			// Checked once, at construction, so a later change to CanPost does not add or remove
			// the item.
			if (Settings.CurrentChannel.CanPost)
				ToolbarItems.Add(new ToolbarItem("AddHub", "newhub.png", addHub, ToolbarItemOrder.Primary, 2) { Text = BelralioResources.WritePost});
		}

        async void addHub()
		{
			Device.BeginInvokeOnMainThread(async ()=> await Navigation.PushAsync(new AddHubPage()));
		}
        
        /// <summary>
        /// This is the only place where the HubAdded subscription from initializeProfilePage is
        /// removed.
        /// </summary>
        ~ProfilePage()
        {
            MessagingCenter.Unsubscribe<ApplicationBase>(this, "HubAdded");
        }
	}
}
