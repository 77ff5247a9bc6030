/*
 * Shows one hub above its comment list. Construction adds toolbar items, picks a header template
 * from the view model's hub type and places it above the list of a CommentsSection, which becomes
 * the page content. Once the page loads, hub details are fetched before the comments, unless the
 * hub type rules loading out. A share item sends the plain-text description, and a menu limited to
 * the current channel deletes the hub.
 */
using System;
using System.Collections.Generic;
using Common.Core;
using Common.Core.Tools;
using Belralio.Repository;
using Belralio.ViewModel;
using Plugin.Share;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CoreResources = Common.Core.Properties.Resources;
using BelralioResources = Belralio.Resources.BelralioResources;

namespace Belralio.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HubPage
    {
        /// <summary>
        /// Kept so OnLoaded can start comment loading after the hub details.
        /// </summary>
        private CommentsSection _commentsSection;

        public HubPage()
        {
            initialize();
        }

        public HubPage(HubViewModel hubViewModel) : base(hubViewModel)
        {
            initialize();
        }

        protected override Dictionary<string, string> GetTrackMetadata()
        {
            return new Dictionary<string, string>()
            {
                { "hubid", ViewModel.HubId }
            };
        }

        protected override async void OnLoaded()
        {

            // Type "S" never loads, "Q" and "C" load only when a channel name is set, and every
            // other type always loads.
            var skip = false;
            switch (ViewModel.HubType)
            {
                case "S":
                    skip = true;
                    break;
                case "Q":
                case "C":
                    skip = string.IsNullOrEmpty(ViewModel.ChannelName);
                    break;
            }

            if (skip)
                return;

            // Awaited first, so the comments section starts only after the hub itself has loaded.
            await ViewModel.LoadHubDetails();
            await _commentsSection.OnLoaded();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Taken from Content, so if Content is no longer a CommentsSection the call is
            // skipped.
            var _commentsSection = Content as CommentsSection;
            _commentsSection?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var _commentsSection = Content as CommentsSection;
            _commentsSection?.OnDisappearing();
        }

        private void initialize()
        {
            // Must run before the Resources lookups below, which read templates defined in the
            // page XAML.
            InitializeComponent();

            sendButton();
            createMoreMenu();

            Xamarin.Forms.View header;

            // For example, type "C" falls to the default case and gets HubTemplate.
            switch (ViewModel.HubType)
            {
                case "S":
                    header = (Xamarin.Forms.View)Resources["RehubTemplate"];
                    break;
                case "Q":
                    header = (Xamarin.Forms.View)Resources["QuoteTemplate"];
                    break;
                default:
                    header = (Xamarin.Forms.View)Resources["HubTemplate"];
                    break;
            }

            _commentsSection = new CommentsSection(ViewModel);
            // Set as the list header so it scrolls together with the comments.
            _commentsSection.ListView.Header = header;
            Content = _commentsSection;
        }

        void sendButton()
        {
            var shareToolbarItem = new ToolbarItem
            {
                BindingContext = ViewModel,
                Text = CoreResources.Share,
                Icon = "share_external.png",
                Order = ToolbarItemOrder.Secondary
            };

            shareToolbarItem.Clicked += async (sender, args) =>
            {
                await CrossShare.Current.Share(new Plugin.Share.Abstractions.ShareMessage
                {
                    Text = ViewModel.Description.Html2PlainTextQuick()
                });
            };

            ToolbarItems.Add(shareToolbarItem);
        }

        void createMoreMenu()
        {
            // Only hubs whose channel code matches the current channel under Text.CompareEx get
            // the menu.
            if (!Text.CompareEx(ViewModel.ChannelCode, Settings.CurrentChannelCode))
                return;

            var moreToolbarItem = new ToolbarItem
            {
                BindingContext = ViewModel,
                Text = "more",
                Icon = "more.png",
                Order = ToolbarItemOrder.Secondary
            };

            moreToolbarItem.Clicked += moreMenuButtonOnClicked;
            ToolbarItems.Add(moreToolbarItem);
        }

        private async void moreMenuButtonOnClicked(object sender, EventArgs eventArgs)
        {
            var deleteHubAction = BelralioResources.Delete;

            // The chosen button's text is returned, so any answer other than the Delete text, such
            // as cancelling, ends here.
            var action = await DisplayActionSheet(
                            BelralioResources.MakeChoice,
                            BelralioResources.Cancel,
                            null,
                            deleteHubAction);

            if (action != deleteHubAction)
                return;

            await HubsRepository.DeleteHub(Settings.CurrentChannelCode, ViewModel.HubId);
            await Navigation.PopAsync();

            // Sent after the page is popped, with the deleted hub's view model as the message
            // argument.
            MessagingCenter.Send(ApplicationBase.Current, "HubDeleted", ViewModel);
        }
    }
}
