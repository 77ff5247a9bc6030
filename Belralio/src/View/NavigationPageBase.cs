/*
 * Serves as the app's master/detail shell. InitNavigationPage registers MessagingCenter handlers
 * that turn app-wide messages (channel switches, menu actions, links, hub share and unshare, chat
 * opening) into pushes onto the Detail page's navigation stack, then builds the menu and the
 * detail page. Most pushes go through navigateTo, which skips a page whose BindingContext equals
 * the top page's and pushes on the main thread. Incoming notification payloads are turned into
 * those same messages, so a tapped notification follows the same path as an in-app action.
 * Subclasses supply SetDetailPage, and UnsubscribeMessages undoes the listed subscriptions by the
 * same keys.
 */
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Factory;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Tools;
using Common.Core.View;
using Common.Core.ViewModel;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.Tools;
using Messages = Belralio.Tools.Messages;
using Belralio.ViewModel;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Belralio.View
{
    /// <summary>
    /// Subclasses must implement SetDetailPage, which is called both at start-up and after every
    /// channel switch to rebuild Detail.
    /// </summary>
    public abstract class NavigationPageBase : BaseMasterDetailPage
    {
        /// <summary>
        /// The first seven handlers use this page as the subscriber and the rest use
        /// ApplicationBase.Current, so UnsubscribeMessages must pass the same subscriber object for
        /// each message to remove it.
        /// </summary>
        public virtual void InitNavigationPage()
        {
            MessagingCenter.Subscribe<ApplicationBase, UserChannelViewModel>(this, Messages.CurrentChannelChanged, (page, selectedChannel) =>
            {
                // The menu is closed before the same-channel check, so reselecting the current
                // channel still hides the flyout.
                IsPresented = false;

                // Codes are compared, not instances: picking the channel that is already current
                // only closes the menu and rebuilds nothing.
                if (Settings.CurrentChannel != null && Settings.CurrentChannel.Code == selectedChannel.Code)
                    return;

                // The setting is updated before NavigationPageChanged is sent and before
                // SetDetailPage runs, so listeners and the new detail page read the new channel.
                Settings.CurrentChannel = selectedChannel.UserChannel;
                MessagingCenter.Send(ApplicationBase.Current, Messages.NavigationPageChanged);
                // This shell stays on screen, so it keeps taking the pushes that the message above dropped.
                MessagingCenter.Subscribe<ApplicationBase, NotificationPayload>(this, ApplicationBase.IncomingPayloadReceived, (app, payload) => OnIncomingPayload(payload));
                SetDetailPage();
            });

            MessagingCenter.Subscribe<SettingsPage>(this, Messages.LanguageChanged, page =>
            {
                IsPresented = false;
                // A new SettingsPage instance is pushed on the main thread after a language
                // change.
                Device.BeginInvokeOnMainThread(() => { Detail.Navigation.PushAsync(new SettingsPage()); });
            });

            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.OpenHelpAction, sender =>
            {
                IsPresented = false;
                Device.BeginInvokeOnMainThread(() => { Detail.Navigation.PushAsync(new HelpPage()); });
            });

            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.OpenSettingsAction, sender =>
            {
                IsPresented = false;
                Device.BeginInvokeOnMainThread(() => { Detail.Navigation.PushAsync(new SettingsPage()); });
            });

            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.OpenFeedbackAction, sender =>
            {
                IsPresented = false;
                // Unlike the help and settings handlers, this push is not wrapped in
                // BeginInvokeOnMainThread and runs on the thread that sent the message.
                Detail.Navigation.PushAsync(new FeedbackPage());
            });

            // Handled by getPicture, which offers camera or gallery and passes the photo back to
            // the sending ProfileViewModel.
            MessagingCenter.Subscribe<ProfileViewModel>(this, Messages.ChangeChannelIconAction, getPicture);

            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.WebServiceExceptionOccured, async sender =>
            {
                IsPresented = false;
                // Pushed modally, so the exception page covers the whole detail stack rather than
                // joining it.
                await Detail.Navigation.PushModalAsync(new ExceptionPage());
            });

            MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenBrowserHtml, (sender, html) =>
            {
                // Null or empty text is ignored, so no blank browser page is pushed.
                if (string.IsNullOrEmpty(html)) return;
                navigateTo(new WebBrowserPage { Html = html });
            });

            MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenBrowserUri, (sender, uri) =>
            {
                if (string.IsNullOrEmpty(uri)) return;
                navigateTo(new WebBrowserPage(uri));
            });

            MessagingCenter.Subscribe<ApplicationBase, ChannelTypeViewModel>(ApplicationBase.Current, Messages.OpenTypedChannels,
                (sender, channelType) => { navigateTo(new ChannelListPage(channelType, Settings.CurrentChannel.Code)); });

            MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenWidget,
                (model, widgetcode) => { navigateTo(new WebBrowserPage { Html = widgetcode.GetWidgetUrl().WrapLinkByFrame() }); });

            MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenHubAction, async (sender, hubId) =>
            {
                var hubVm = DependencyService.Get<IHubViewModelFactory>().GetViewModel(hubId);
                // An empty HubType is taken to mean the view model has no details yet; they are
                // fetched behind a wait dialog, which is hidden once loading completes.
                if (string.IsNullOrEmpty(hubVm.HubType))
                {
                    var loading = UserDialogs.Instance.Loading(BelralioResources.Wait);
                    await hubVm.LoadHubDetails();
                    loading.Hide();
                }
                navigateTo(new HubPage(hubVm));
            });

            MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenChannelAction, async (sender, channelCode) =>
            {
                // Delegates to the virtual OpenChannel so subclasses can change how a channel is
                // opened.
                await OpenChannel(channelCode);
            });

            MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.HashtagSearchAction, async (sender, hashtag) =>
            {
                // Delegates to the virtual OpenHashtag; both of these go through the MainPageBase
                // in the detail stack.
                await OpenHashtag(hashtag);
            });

            MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenFollowingAction,
                (sender, channelCode) => { navigateTo(new ChannelListPage(ChannelViewType.Following, channelCode)); });

            MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenFollowersAction,
                (sender, channelCode) => { navigateTo(new ChannelListPage(ChannelViewType.Followers, channelCode)); });

            MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.QuoteHubAction,
                (sender, sourceHubId) =>
                {
                    navigateTo(new AddHubPage(sourceHubId));
                });

            MessagingCenter.Subscribe<ApplicationBase, Uri>(ApplicationBase.Current, Messages.IncomingUrl,
                async (sender, uri) =>
                {
                    // The query is parsed once; the host then chooses the branch, e.g. a channel
                    // host with ?code=abc opens channel abc.
                    var query = HttpUtility.ParseQueryString(uri.Query);
                    if (uri.Host.CompareEx("channel"))
                    {
                        string channelcode;
                        // Keys are tried in order and the first one found wins; with none present
                        // the link does nothing.
                        if (query.TryGetValue("CHANNEL", out channelcode)
                            || query.TryGetValue("channel", out channelcode)
                            || query.TryGetValue("code", out channelcode))
                        {
                            // Re-sent as OpenChannelAction so the link takes the same path as an
                            // in-app channel tap.
                            MessagingCenter.Send(ApplicationBase.Current, Messages.OpenChannelAction, channelcode);
                        }
                    }
                    else if (uri.Host.CompareEx("hashtag"))
                    {
                        string hashtagCode;
                        if (query.TryGetValue("HASHTAG", out hashtagCode) || query.TryGetValue("code", out hashtagCode))
                        {
                            // The hashtag message is sent on the main thread, so its handler can
                            // navigate.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenter.Send(ApplicationBase.Current, Messages.HashtagSearchAction, hashtagCode);
                            });
                        }
                    }
                    else if (uri.Host.CompareEx("subscribechannelnf"))
                    {
                        string channelCode;
                        // Without a code the link is dropped silently and SubscriptionsChanged is
                        // not sent.
                        if (!query.TryGetValue("code", out channelCode)) return;

                        var chFactory = DependencyService.Get<IChannelViewModelFactory>();
                        var channelVm = chFactory.GetViewModel(channelCode);

                        // An empty Name means details are not loaded; they are fetched so the
                        // confirm dialog can show the name and the subscription flags are current.
                        if (string.IsNullOrEmpty(channelVm.Name))
                        {
                            var loading = UserDialogs.Instance.Loading(BelralioResources.Wait);
                            await channelVm.LoadDetails();
                            loading.Hide();
                        }
                        // When notifications are already on, an error message shows for 2000 ms
                        // and the confirm step is skipped, but SubscriptionsChanged is still sent
                        // below.
                        if (channelVm.IsNotificationSubscribed)
                        {
                            UserDialogs.Instance.ShowError(string.Format(BelralioResources.AlreadySubscribed, channelCode), 2000);
                        }
                        else
                        {
                            // The message is the channel name, or the code when no name loaded;
                            // cancelling returns before SubscriptionsChanged.
                            var confirmed = await UserDialogs.Instance.ConfirmAsync(
                                string.IsNullOrEmpty(channelVm.Name) ? channelCode : channelVm.Name,
                                BelralioResources.ChooseAction,
                                null,
                                BelralioResources.Cancel);
                            if (!confirmed) return;

                            // The channel subscription is made first and notifications are turned
                            // on only after it, each step skipped when its flag is already set.
                            if (!channelVm.IsSubscripted)
                                channelVm.ChangeSubscriptionState.Execute(null);

                            if (!channelVm.IsNotificationSubscribed)
                            {
                                await channelVm.ChangeNotificationsSubscriptionState();
                                UserDialogs.Instance.Toast(new ToastConfig(BelralioResources.SuccessfullySubscribed));
                            }
                        }

                        // Sent on both the already-subscribed and the newly subscribed paths,
                        // carrying the channel code.
                        MessagingCenter.Send(ApplicationBase.Current, Messages.SubscriptionsChanged, channelCode);
                    }
                });

            MessagingCenter.Subscribe<ApplicationBase, HubViewModel>(ApplicationBase.Current, Messages.ChooseShareAction,
                (@base, model) =>
                {
                    // Sharing is handled as quoting: the hub id is forwarded to QuoteHubAction,
                    // which pushes AddHubPage.
                    MessagingCenter.Send(ApplicationBase.Current, Messages.QuoteHubAction, model.HubId);
                });

            MessagingCenter.Subscribe<ApplicationBase, HubViewModel>(ApplicationBase.Current, Messages.UnshareAction, async (@base, unsharedHub) =>
            {
                var deleteActionText = BelralioResources.Delete;
                // Only the Delete button goes on; Cancel or dismissing the sheet returns with
                // nothing changed.
                var action = await DisplayActionSheet(BelralioResources.ChooseAction, BelralioResources.Cancel, null, deleteActionText);
                if (action != deleteActionText) return;

                var hubFactory = DependencyService.Get<IHubViewModelFactory>();
                // The source hub is captured before unsharedHub may be replaced by the source's
                // view model below.
                var sourceHub = unsharedHub.SourceHub;

                // A hub owned by the current channel is that channel's own copy: it is deleted,
                // and unsharedHub becomes the source hub so the final loop clears the rehub flag
                // on the original.
                if (unsharedHub.ChannelCode.CompareEx(Settings.CurrentChannelCode))
                {
                    var hubToDelete = unsharedHub;
                    unsharedHub = DependencyService.Get<IHubViewModelFactory>().GetViewModel(unsharedHub.SourceHubId);

                    // Favorite state is removed and the profile counter decremented before the hub
                    // is deleted.
                    if (hubToDelete.IsFavorite)
                    {
                        ChannelCountersService.DecrementUserProfileFavoriteQt();
                        await HubsRepository.RemoveFromFavorites(Settings.CurrentChannelCode, hubToDelete.HubId);
                    }

                    await HubsRepository.DeleteHub(Settings.CurrentChannelCode, hubToDelete.HubId);
                    MessagingCenter.Send(ApplicationBase.Current, Messages.HubDeleted, hubToDelete);
                }
                else
                {
                    // A hub from another channel is unshared on the server and its flag cleared,
                    // then the cached view models are scanned for related copies.
                    await HubsRepository.UnshareHub(unsharedHub.HubId);
                    unsharedHub.IsRehubed = false;

                    // Iterates the view models held by the factory, so only hubs already loaded
                    // are updated.
                    foreach (var hub in hubFactory)
                    {
                        // Current-channel copies are deleted: when this hub has no source, copies
                        // whose SourceHubId is this hub; otherwise copies of the same source.
                        if (hub.ChannelCode.CompareEx(Settings.CurrentChannelCode))
                            if ((sourceHub == null && string.Equals(hub.SourceHubId, unsharedHub.HubId)) ||
                                (sourceHub != null && string.Equals(hub.SourceHubId, unsharedHub.SourceHubId)))
                            {
                                await HubsRepository.DeleteHub(Settings.CurrentChannelCode, hub.HubId);
                                MessagingCenter.Send(ApplicationBase.Current, Messages.HubDeleted, hub);
                            }

                        // When the unshared hub is itself a rehub, its source and every hub
                        // sharing that source are unshared too.
                        if (sourceHub != null)
                            if (string.Equals(hub.HubId, unsharedHub.SourceHubId) ||
                                string.Equals(hub.SourceHubId, unsharedHub.SourceHubId))
                            {
                                await HubsRepository.UnshareHub(hub.HubId);
                                hub.IsRehubed = false;
                            }
                    }
                }

                // Final pass clears IsRehubed on the hub and on every cached hub pointing to it;
                // e.g. deleting own copy X of source S makes unsharedHub S, so S and each hub with
                // SourceHubId S are unshared.
                foreach (var hub in hubFactory)
                {
                    if (string.Equals(hub.HubId, unsharedHub.HubId) ||
                        string.Equals(hub.SourceHubId, unsharedHub.HubId))
                    {
                        await HubsRepository.UnshareHub(hub.HubId);
                        hub.IsRehubed = false;
                    }
                }
            });

            MessagingCenter.Subscribe<ChatViewModel>(ApplicationBase.Current, Messages.OpenChatAction, sender =>
            {
                // Null-conditional steps make a missing Detail count as no chat page; navigateTo
                // then returns on its own null check.
                if (!(Detail
                    ?.Navigation
                    ?.NavigationStack
                    ?.LastOrDefault() is SignalRChatPage))
                {
                    // The page comes from ChatPageCache, indexed by the sending view model.
                    navigateTo(ChatPageCache.Instance[sender]);
                }
            });

            // Master and detail are built after the subscriptions are in place.
            SetMasterPage();
            SetDetailPage();
        }


        public virtual void SetMasterPage()
        {
            // Only iOS gets the menu icon; other platforms get an empty string.
            Master = new MenuPage
            {
                Icon = Device.RuntimePlatform == Device.iOS ? "humburger.png" : string.Empty,
                Padding = DefaultValues.DefaultThickness,
            };
        }

        /// <summary>
        /// Must assign Detail; navigateTo, OpenChannel and OpenHashtag all work on Detail's
        /// navigation stack.
        /// </summary>
        public abstract void SetDetailPage();

        /// <summary>
        /// Each call must match its Subscribe in type arguments, subscriber and message name, or
        /// that handler stays registered.
        /// </summary>
        public virtual void UnsubscribeMessages()
        {
            MessagingCenter.Unsubscribe<ApplicationBase, UserChannelViewModel>(this, Messages.CurrentChannelChanged);
            MessagingCenter.Unsubscribe<SettingsPage>(this, Messages.LanguageChanged);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.OpenHelpAction);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.OpenSettingsAction);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.OpenFeedbackAction);
            MessagingCenter.Unsubscribe<ProfileViewModel>(this, Messages.ChangeChannelIconAction);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.WebServiceExceptionOccured);
            MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenBrowserHtml);
            MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenBrowserUri);
            MessagingCenter.Unsubscribe<ApplicationBase, ChannelTypeViewModel>(ApplicationBase.Current, Messages.OpenTypedChannels);
            MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenWidget);
            MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenHubAction);
            MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenChannelAction);
            MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.HashtagSearchAction);
            MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenFollowingAction);
            MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.OpenFollowersAction);
            MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, Messages.QuoteHubAction);
            MessagingCenter.Unsubscribe<ChatViewModel>(ApplicationBase.Current, Messages.OpenChatAction);
            MessagingCenter.Unsubscribe<ApplicationBase, Uri>(ApplicationBase.Current, Messages.IncomingUrl);
            MessagingCenter.Unsubscribe<ApplicationBase, HubViewModel>(ApplicationBase.Current, Messages.ChooseShareAction);
            MessagingCenter.Unsubscribe<ApplicationBase, HubViewModel>(ApplicationBase.Current, Messages.UnshareAction);
        }

        /// <summary>
        /// On iOS false is returned at once. Elsewhere the top modal page is used only if it is a
        /// NavigationPageBase; at the root of its detail stack the press is consumed, otherwise one
        /// page is popped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform == Device.iOS) return false;

            var navigationPage = Navigation.ModalStack.LastOrDefault() as NavigationPageBase;
            var detailPage = navigationPage?.Detail;

            if (detailPage == null) return false;

            if (detailPage.Navigation.NavigationStack.Count == 1)
                return true;

            detailPage.Navigation.PopAsync();
            return true;
        }
        
        private async void getPicture(ProfileViewModel profileViewModel)
        {
            // Network reachability is checked before any dialog, since the new icon must be
            // uploaded.
            if (!ApplicationBase.IsNetworkReachable)
            {
                UserDialogs.Instance.Toast(BelralioResources.NoInternetConnection);
                return;
            }

            var takeNewIcon = BelralioResources.TakePhoto;
            var selectNewIcon = BelralioResources.PickPhoto;

            var action = await DisplayActionSheet(BelralioResources.ChooseAction, BelralioResources.Cancel, null, takeNewIcon, selectNewIcon);
            // Camera and gallery use the same size and a compression quality of 90.
            var photoSize = PhotoSize.Large;
            var compressionQuality = 90;

            // The chosen text is compared with the button labels; Cancel or dismissal matches
            // neither, so nothing happens.
            if (action == selectNewIcon)
            {
                var file = await CameraService.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = photoSize,
                    CompressionQuality = compressionQuality,
                });

                // The picked file is handed to the profile view model without awaiting the upload.
                profileViewModel.ChangeIconAsync(file);
            }
            else if (action == takeNewIcon)
            {
                // The front camera is used with cropping allowed.
                var file = await CameraService.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    AllowCropping = true,
                    DefaultCamera = CameraDevice.Front,
                    PhotoSize = photoSize,
                    CompressionQuality = compressionQuality,
                });

                profileViewModel.ChangeIconAsync(file);
            }
        }

        protected virtual async Task OpenHashtag(string hashtag)
        {
            // SingleOrDefault looks for the single MainPageBase in the detail stack; with none, or
            // no Detail, the request is dropped.
            var rootPage = Detail?.Navigation.NavigationStack.SingleOrDefault(page => page is MainPageBase) as MainPageBase;
            if (rootPage == null) return;

            await rootPage.OpenHashtag(hashtag);
        }

        protected virtual async Task OpenChannel(string channelCode)
        {
            var rootPage = Detail?.Navigation.NavigationStack.SingleOrDefault(page => page is MainPageBase) as MainPageBase;
            if (rootPage == null) return;

            await rootPage.OpenChannel(channelCode);
        }

        private void navigateTo(Page page)
        {
            // Without a Detail page there is nowhere to push, so the request is dropped.
            var navigation = Detail?.Navigation;
            if (navigation == null) return;

            var lastPage = navigation.NavigationStack.LastOrDefault();

            // A push is skipped when the top page already shows an equal BindingContext, which
            // stops the same content from stacking twice. A top page without one (the tabs) never matches.
            if (lastPage?.BindingContext != null && lastPage.BindingContext.Equals(page.BindingContext))
                return;

            // The push is marshalled to the main thread, so handlers running on background threads
            // can call navigateTo.
            Device.BeginInvokeOnMainThread(async () => { await navigation.PushAsync(page); });
        }

        protected override void OnIncomingPayload(NotificationPayload payload)
        {
            // The base handling runs first; the cases below then map the action to app messages.
            base.OnIncomingPayload(payload);
            var args = payload.Payload;
            if (payload.Action == Actions.OpenUrl)
            {
                object uri;
                // ApplicationBase.OnIncomingPayload has turned the URI's text into a Uri. A web address
                // opens in the browser page; the app's own links go to their handlers.
                if (args.TryGetValue("URI", out uri))
                {
                    // http and https addresses open in the browser page; any other scheme goes to
                    // the IncomingUrl handler, where the host picks the branch.
                    if (uri is Uri web && (web.Scheme == Uri.UriSchemeHttp || web.Scheme == Uri.UriSchemeHttps))
                        MessagingCenter.Send(ApplicationBase.Current, Messages.OpenBrowserUri, web.ToString());
                    else
                        MessagingCenter.Send(ApplicationBase.Current, Messages.IncomingUrl, uri as Uri);
                }
            }
            else if (payload.Action == Belralio.Helpers.Actions.HubIncome || payload.Action == Belralio.Helpers.Actions.InChannelHubIncome || payload.Action == Belralio.Helpers.Actions.Reference)
            {
                object hubId = null;
                // Hub notifications, in-channel hub notifications and references are handled
                // alike, and only a default tap with a non-null HUBID opens the hub, whose id is
                // sent as a string.
                if ((payload.NotificationInteractionType == NotificationInteractionType.Default && args != null &&
                     args.TryGetValue("HUBID", out hubId) &&
                     hubId != null))
                {
                    MessagingCenter.Send(ApplicationBase.Current, Messages.OpenHubAction, hubId.ToString());
                }
            }
            else if (payload.Action == Belralio.Helpers.Actions.MessageIncome)
            {
                object chatId = null;
                if ((payload.NotificationInteractionType == NotificationInteractionType.Default && args != null &&
                     args.TryGetValue("CHATID", out chatId) &&
                     chatId != null))
                {
                    // The chat lookup runs on a new task started from here.
                    new Task(() => { openChat(chatId); }).Start();
                }
            }
        }

        private async void openChat(object chatId)
        {
            // Chats are fetched for the current channel and matched by Id against the payload
            // value as a string; no match means nothing opens.
            var chat = (await ChatRepository.GetChats(Settings.CurrentChannelCode)).Chats.FirstOrDefault(c => c.Id == chatId.ToString());
            if (chat != null)
                MessagingCenter.Send(new ChatViewModel(chat), Messages.OpenChatAction);
        }
    }
}
