/*
 * Shows the user's hub lists with a tip, and opens a list's feed page when an item is tapped. In
 * the BELRALIO app it also offers a toolbar button that opens a modal page for creating a list.
 * MessagingCenter messages keep the shown lists current: "ListEdited" rereads the feed, and
 * "ListRemoved" drops the sending list view model from the elements. The constructor subscribes to
 * both messages, and the finalizer unsubscribes from them.
 */
using System;
using System.Collections.Generic;
using Common.Core.ViewModel;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.View
{
    public partial class HubListsPage : HubListsPageXaml
    {
        /// <summary>
        /// A new list holding a single tip is built each time this property is read.
        /// </summary>
        protected override List<TipInfo> Tips => new List<TipInfo>
            {
                new TipInfo
                {
                    Title = BelralioResources.MyListsCaps,
                    Description = BelralioResources.DescriptionList,
                }
            };

        public HubListsPage()
        {
            this.InitializeComponent();

            var addNewListButton = new ToolbarItem
            {
                Icon = (FileImageSource)"plus.png",
                Text = BelralioResources.AddNewList
            };
            // The click handler is attached before the app check, so it is wired even when the
            // button is never added.
            addNewListButton.Clicked += this.createList;
            // The add button is shown only for the BELRALIO app; other apps get no way to create a
            // list from this page.
            if (Common.Core.ApplicationBase.Current.AppId == "BELRALIO")
            {
                this.ToolbarItems.Add(addNewListButton);
            }

            // Edit list
            MessagingCenter.Subscribe<Common.Core.ApplicationBase>(
                this,
                "ListEdited",
                async (sender) => await this.ViewModel.ReReadFeed());

            // Delete list
            MessagingCenter.Subscribe<HubListViewModel>(
                this,
                "ListRemoved",
                async (sender) => this.ViewModel.Elements.Remove(sender));
        }

        /// <summary>
        /// Both subscriptions made in the constructor are removed here, but only when the garbage
        /// collector finalizes the page.
        /// </summary>
        ~HubListsPage()
        {
            MessagingCenter.Unsubscribe<Common.Core.ApplicationBase>(this, "ListEdited");
            MessagingCenter.Unsubscribe<HubListViewModel>(this, "ListRemoved");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Runs after the base load logic, so the elements are refreshed each time the page
            // loads.
            this.ViewModel.RefreshElements();
        }

        private async void showListFeed(object sender, ItemTappedEventArgs arguments)
        {
            // Any tapped item that is not a HubListViewModel, null included, is ignored, so the
            // later cast cannot fail.
            if ((arguments.Item as HubListViewModel) is null)
            {
                return;
            }

            // Deselect item tapped
            if (sender is ListView listView)
            {
                // Clears the selection highlight the tap leaves behind.
                listView.SelectedItem = null;
            }

            // Pushes the feed page for the tapped list on the main thread.
            Device.BeginInvokeOnMainThread(
                async () =>
                {
                    await this.Navigation.PushAsync(
                        new HubListFeedPage((HubListViewModel)arguments.Item));
                });
        }

        private async void createList(object sender, EventArgs eventArgs)
        {
            EditListPage page = new EditListPage();

            // Only iOS gets an explicit cancel button on the edit page.
            if (Device.RuntimePlatform == Device.iOS)
            {
                page.AddCancelButton();
            }

            // The edit page is wrapped by WithinNavigationPage and shown modally, not pushed onto
            // the current stack.
            await this.Navigation.PushModalAsync(page.WithinNavigationPage(true));
        }
    }
}
