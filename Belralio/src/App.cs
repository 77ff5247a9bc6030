/*
 * Wires the Belralio app into the shared application base: it registers its view-model factories
 * and pages, reacts to the authentication-complete and URL-changed messages, and chooses which
 * root page to show. After each sign-in, the authentication handler reloads the server properties
 * into Settings and picks the first available channel as current. It then starts a SignalR
 * connection whose messages become notification payloads, and on Android it asks for
 * location-tracking parameters. GotoMainPage reads the properties saved by that handler to decide
 * between the channel shell and an error page.
 */
using System;
using System.Globalization;
using System.Linq;
using Common.Core;
using Common.Core.Converters;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Model;
using Common.Core.Repository;
using Common.Core.View;
using Common.Core.ViewModel;
using Belralio;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.View;
using Newtonsoft.Json;
using SignalR.Core.Model;
using SignalR.Core.Services;
using Xamarin.Forms;
using FrazzApps.Xamarin.AnalyticsConnector;

namespace Belralio
{
    public class App : ApplicationBase
    {
        public const string TrackingId = "UA-00000000-0";


        /// <summary>
        /// Time of the last properties load, used to ignore repeated authentication messages; it
        /// starts at DateTime.MinValue, so the first message is always handled.
        /// </summary>
        DateTime _lastPropertiesLoad;

        /// <summary>
        /// Also the key passed to SignalServices.CreateServiceForApp when the realtime connection
        /// starts.
        /// </summary>
        public override string AppId => "BELRALIO";

        public override string AppName => "Belralio";

        public override bool PushNotificationsEnabled => true;

        public override bool IgnoreGlobalVersionCheck
            => true;

        protected override void Initialize()
        {
            base.Initialize();

            // Registered before RegisterServices, so Belralio's own welcome view model is used
            // wherever the shared WelcomeViewModel type is requested.
            DependencyService.Register<WelcomeViewModel, ViewModel.WelcomeViewModel>();
            RegisterServices();

            MessagingCenter.Subscribe<ApplicationBase>
                (
                this,
                AuthenticationComplete,
                @base =>
                {
                    // Skips an authentication message that comes less than two seconds after the
                    // last load; for example, a second message 0.5 s later does nothing.
                    if ((DateTime.Now - _lastPropertiesLoad).TotalSeconds < 2)
                        return;

                    // Runs synchronously inside the message handler, so the channel choice and the
                    // SignalR start below already see the new properties, which Settings stores in
                    // serialized form.
                    Settings.Properties = AsyncHelpers.RunSync(PropertiesRepository.LoadProperties);

                    // Uses the first channel in server order, or null when the list is null or
                    // empty; GotoMainPage treats that case as having no data.
                    Settings.CurrentChannel = Settings.Properties.AvailableChannels?.FirstOrDefault();

                    _lastPropertiesLoad = DateTime.Now;

                    // Not awaited: the connection is set up in the background while the handler
                    // carries on.
                    initializeSignalR();

                    if (Device.RuntimePlatform != Device.Android)
                        return;

                    var macAddress =
                        DependencyService.Get<IMacAddressProvider>(DependencyFetchTarget.GlobalInstance)
                                         .MacAddress;

                    var trackingParameters = AsyncHelpers.RunSync(
                                                                  async () =>
                                                                  await
                                                                  LocationRepository.GetTrackingParameters(
                                                                                                           macAddress));

                    // Other parts of the app receive the tracking parameters fetched for this
                    // device's MAC address through this message.
                    MessagingCenter.Send(Current, LocationTrackingParametersReceived, trackingParameters);
                },
                null);

            // The resource culture follows the culture string kept in the shared settings, so
            // BelralioResources texts come out in that language.
            BelralioResources.Culture = new CultureInfo(Common.Core.Helpers.Settings.Culture);

            MessagingCenter.Subscribe<ApplicationBase, UrlSettingsViewModel.WebServiceURLViewModel>
                (
                 this,
                 UrlChanged,
                 (sender, viewModel) =>
                 {
                     // Calls Reset on five of the six factories registered in RegisterServices;
                     // the message view-model factory is left as it is.
                     DependencyService.Get<IHubListViewModelFactory>().Reset();
                     DependencyService.Get<IHubViewModelFactory>().Reset();
                     DependencyService.Get<IChannelViewModelFactory>().Reset();
                     DependencyService.Get<IProfileViewModelFactory>().Reset();
                     DependencyService.Get<IUserChannelViewModelFactory>().Reset();
                });
        }

        /// <summary>
        /// Belralio's own view-model factories and pages, for every app that shows Belralio pages.
        /// </summary>
        public static void RegisterServices()
        {
            DependencyService.Register<IHubViewModelFactory, HubViewModelFactory>();
            DependencyService.Register<IChannelViewModelFactory, ChannelViewModelFactory>();
            DependencyService.Register<IProfileViewModelFactory, ProfileViewModelFactory>();
            DependencyService.Register<IHubListViewModelFactory, HubListViewModelFactory>();
            DependencyService.Register<IUserChannelViewModelFactory, UserChannelViewModelFactory>();
            DependencyService.Register<IMessageViewModelFactory, MessageViewModelFactory>();
            DependencyService.Register<SearchChannelsPage>();
        }

        public override void InitGoogleAnalytics()
        {
            base.InitGoogleAnalytics();

            // The app name combines platform and idiom, for example "Belralio" + "iOS" + "Phone"
            // gives "BelralioiOSPhone", and it replaces whatever the base call set.
            ApplicationBase.GoogleAnalytics = new GoogleAnalytics(TrackingId,
                                 "Belralio" + Device.RuntimePlatform + Device.Idiom,
                                 DependencyService.Get<IVersionProvider>().VersionName,
                                 "com.it.belralio", Common.Core.Helpers.Settings.GoogleAnalyticsUserId);
        }

        public override void StartRegistrationFlow()
        {
            // A shell shown over the sign-in pages stops listening before they replace it.
            foreach (var shell in MainPage?.Navigation.ModalStack.OfType<BelralioNavigationPage>() ?? Enumerable.Empty<BelralioNavigationPage>())
                shell.UnsubscribeMessages();
            base.StartRegistrationFlow();

            // On first launch the flag is cleared and the page set by the base flow stays; on
            // later launches it is replaced by the authentication page.
            if (Settings.IsFirstLaunch)
            {
                Settings.IsFirstLaunch = false;
                return;
            }

            MainPage = new AuthenticationPage().WithinNavigationPage(true);
        }

        public override void GotoMainPage()
        {
            // While the app is not active, only the request is recorded in PendingToOpenMainPage
            // and no page is shown.
            if (!IsActive)
            {
                PendingToOpenMainPage = true;
                return;
            }

            var properties = Settings.Properties;

            var hasAccess = properties.HasAccess;
            // Data counts as loaded only when at least one channel is available, not merely when
            // the list exists.
            var isDataLoaded = properties.AvailableChannels != null && properties.AvailableChannels.Any();

            if (hasAccess && isDataLoaded)
            {
                (MainPage as BelralioNavigationPage)?.UnsubscribeMessages();

                if (MainPage == null)
                {
                    // With no root page yet the shell becomes the root on the main thread;
                    // otherwise it is pushed modally over the current page.
                    Device.BeginInvokeOnMainThread(() => MainPage = new BelralioNavigationPage());
                }
                else
                {
                    MainPage.Navigation.PushModalAsync(new BelralioNavigationPage());
                }
            }
            else
            {
                // With channels present, the failure is a lack of access and the server's error
                // message is shown; with none, a fixed no-channels text is shown.
                var viewModel = new ErrorPage(isDataLoaded ? Settings.Properties.ErrorMessage : BelralioResources.NoChannelsForUser);
                viewModel.AddDoneButton(BelralioResources.Back);
                MainPage.Navigation.PushModalAsync(viewModel.WithinNavigationPage(true));
            }
        }

        async void initializeSignalR()
        {
            try
            {
                var signal = SignalServices.CreateServiceForApp(Current.AppId);
                signal.OnMessageReceived += (o, message) =>
                {
                    var dataStr = message.Message;

                    // Each message is read in three steps: the envelope is parsed, its loosely
                    // typed Payload is written back to JSON and parsed again as a
                    // NotificationPayload, and the same date converter is used throughout.
                    var incomingPayload = JsonConvert.DeserializeObject<IncomingPushNotificationEventArgs>(dataStr, new JsonDateTimeConverter());
                    var json = JsonConvert.SerializeObject(incomingPayload.Payload, new JsonDateTimeConverter());
                    var payload = JsonConvert.DeserializeObject<NotificationPayload>(json, new JsonDateTimeConverter());
                    // Treated as if the user had opened the notification, and given the envelope's
                    // message text.
                    payload.NotificationInteractionType = NotificationInteractionType.Opened;
                    payload.Message = incomingPayload.Message;

                    // The payload is handed over on the UI thread because the receive event may
                    // fire on another thread.
                    Device.BeginInvokeOnMainThread(() => Current.OnIncomingPayload(payload));
                };

                await signal.Connect();
            }
            catch
            {
            }
        }
    }
}
