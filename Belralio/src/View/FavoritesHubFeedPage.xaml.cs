/*
 * Favorites feed page built on a non-generic intermediate class that fixes the base page's view
 * model to FavoriteHubFeedViewModel. The partial class builds its UI in the constructor and
 * refreshes the view model's elements in OnLoaded.
 */
using System;
using Belralio.ViewModel;
using Common.Core.ViewModel;
using Xamarin.Forms;
using Belralio.Controls;
using Belralio.Repository;
using Common.Core;
using Common.Core.Helpers;
using Plugin.DeviceInfo;
using Plugin.Share;
using Belralio.Resources;
using Belralio.Model;
using Plugin.Calendars;
using Newtonsoft.Json;
using Plugin.LocalNotifications;
using Plugin.LocalNotifications.Abstractions;

namespace Belralio.View
{
	public partial class FavoritesHubFeedPage : FavoritesHubFeedPageXaml
    {
		public FavoritesHubFeedPage ()
		{
			InitializeComponent ();
		}

        protected async override void OnLoaded()
        {
            base.OnLoaded();
            // Because the method is async void, whoever calls OnLoaded cannot await this refresh
            // or catch its exceptions.
            await ViewModel.RefreshElements();
        }
    }

    public class FavoritesHubFeedPageXaml : BelralioContentPageBase<FavoriteHubFeedViewModel>
    {
        public FavoritesHubFeedPageXaml()
        {
        }
    }
}
