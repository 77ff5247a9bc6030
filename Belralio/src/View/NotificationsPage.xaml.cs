/*
 * Shows notifications through a NotificationsViewModel, and the list header binds to that same
 * view model. Elements are refreshed when the page loads. The list takes messages only while the
 * page is visible. The page also supplies a tips key and two tips, on subscriptions and favorites,
 * to its base page.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Belralio.Controls;
using Common.Core.ViewModel;
using Belralio.Resources;

namespace Belralio.View
{
    public partial class NotificationsPage : NotificationsPageXaml
    {
        public NotificationsPage()
        {
            InitializeComponent();
            // The header is given the view model only if it is a View; any other header object
            // gets no binding context here.
            var header = NotificationsList.Header as Xamarin.Forms.View;
            if (header != null)
                ((Xamarin.Forms.View)header).BindingContext = ViewModel;
            
        }

        /// <summary>
        /// Async void override: the base caller does not wait for the refresh to finish.
        /// </summary>
        protected async override void OnLoaded()
        {
            base.OnLoaded();

            await ViewModel.RefreshElements();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This pairs with the unsubscribe in OnDisappearing, so messages reach the list only
            // while the page is on screen.
            NotificationsList.SubscribeMessages();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            NotificationsList.UnsubscribeMessages();
        }

        protected override string TipsKey { get { return "notificationspage"; } }

        /// <summary>
        /// A new list is built on each read, in this order.
        /// </summary>
        protected override List<MainBaseContentPage.TipInfo> Tips
        {
            get
            {
                return new List<MainBaseContentPage.TipInfo>()
                {
                    new MainBaseContentPage.TipInfo() { Title = BelralioResources.YourSubscriptionsCaps, Description = BelralioResources.YourSubscriptionsInfo } ,
                    new MainBaseContentPage.TipInfo() { Title = BelralioResources.FavoritesCaps, Description = BelralioResources.FavoritesInfo },
                };
            }
        }
    }

    public class NotificationsPageXaml : BelralioContentPageBase<Belralio.ViewModel.NotificationsViewModel>
    {
        public NotificationsPageXaml()
        {
        }
    }

}
