/*
 * Sets up the app shell: fixed feature switches, static state shared across pages (the available
 * process types and the memorized item and process fields), startup, connectivity notices and
 * swapping the main page. Initialize registers services, resets the static collections, sets the
 * resource culture and subscribes to AuthenticationComplete. On that message the handler loads the
 * process types, applies the server-sent properties, starts SignalR listening and, on Android,
 * fetches location tracking parameters and rebroadcasts them. OnStart hooks connectivity changes,
 * which toast the link status and ask listeners to process local database operations and sync.
 * Navigation methods unsubscribe the old page before replacing MainPage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Model;
using Common.Core.Repository;
using Common.Core.View;
using Common.Core.ViewModel;
using Belralio.Model;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using SignalR.Core.Services;
using Wms.Model;
using Wms.Resources;
using Wms.Tools;
using Wms.View;
using Wms.ViewModel;
using Xamarin.Forms;


namespace Wms
{
    /// <summary>
    /// Wms app.
    /// </summary>
    public class App : ApplicationBase
    {
        /// <summary>
        /// Gets or sets the app identifier.
        /// </summary>
        /// <value>The app identifier.</value>
        public override string AppId
        {
            // Sent as the AppId argument by DocumentRepository.GetProcessTypes.
            get { return "WMS"; }
        }

        /// <summary>
        /// Set AppId for recieving push from server in OnPushReceived.
        /// </summary>
        public override string NotificationRecieverAppId
        {
            // Also passed by initializeSignalR to SignalServices.CreateServiceForApp to pick the
            // service whose messages this app handles.
            get { return "BELRALIO"; }
        }

        /// <summary>
        /// Gets or sets the AllowQrAuth value.
        /// </summary>
        /// <remarks>В 5 Wms от клиента требуется сделать авторизацию и добавление сервисов через QR code</remarks>
        /// <value>Enable adding service and authorization via QR code.</value>
        public override bool AllowQrAuth
        {
            get
            {
                return true;
            }
        }

        #region variables on app
        /// <summary>
        /// Gets or sets a data of item's field after change value into local database.
        /// </summary>
        /// <value>The memorized dictionaries item field.</value>
        public static Dictionary<string, object> MemorizedItemFields { get; set; }

        /// <summary>
        /// Gets or sets a data of process's field after change value into local database.
        /// </summary>
        /// <remarks>Дані, які запам'ятовуються під час зміни даних локально в документах і задачах шахти.</remarks>
        /// <value>The memorized dictionaries process field.</value>
        public static Dictionary<string, object> MemorizedProcessFields { get; set; }

        /// <summary>
        /// Gets or sets the available process types.
        /// </summary>
        /// <remarks>Типи документів доступні для відкриття</remarks>
        /// <value>The available types.</value>
        public static List<ProcessType> AvailableTypes { get; set; }

        public override bool PushNotificationsEnabled
        {
            // Push notifications are on for every platform except UWP.
            get { return Device.RuntimePlatform != Device.UWP; }
        }

        public override bool IgnoreGlobalVersionCheck
        {
            get { return true; }
        }

        public override bool ShowAddSecureConnection
        {
            get { return false; }
        }
        #endregion

        /// <summary>
        /// True from OnStart until the first connectivity change event, which only clears it, so
        /// that event shows no toast.
        /// </summary>
        private bool _isStart;

        /// <summary>
        /// Identity of the newest SignalR message handler; each initializeSignalR call replaces it,
        /// so handlers attached earlier return without acting.
        /// </summary>
        private object _signalHandlerToken;

        protected override void Initialize()
        {
            base.Initialize();
            Settings.CheckNetworkStatus = false;
            // Makes DependencyService resolve the common WelcomeViewModel type to the Wms
            // subclass.
            DependencyService.Register<Common.Core.ViewModel.WelcomeViewModel, ViewModel.WelcomeViewModel>();
            // The Wms menu opens Belralio's feed, chats and profile pages.
            Belralio.App.RegisterServices();
            // Reset here so readers see empty collections rather than null before the first
            // AuthenticationComplete fills AvailableTypes.
            AvailableTypes = new List<ProcessType>();
            MemorizedItemFields = new Dictionary<string, object>();
            MemorizedProcessFields = new Dictionary<string, object>();

            // Resource strings follow Settings.Culture; a culture name that CultureInfo does not
            // know throws here.
            WmsResources.Culture = new CultureInfo(Settings.Culture);

            // Runs on every AuthenticationComplete message, so each sign-in reloads the types and
            // attaches a new SignalR handler.
            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.AuthenticationComplete, x =>
            {
                // RunSync blocks until the request finishes; its Types then replace AvailableTypes
                // as a whole.
                var request = Common.Core.Helpers.AsyncHelpers.RunSync(DocumentRepository.GetProcessTypes);
                AvailableTypes = request.Types;
                Properties properties = request.BelralioProperties;

				// Without server properties, the shared properties and current channel keep their
				// earlier values; CurrentChannel is null when AvailableChannels is null or empty.
				if (properties != null)
				{
					Belralio.Settings.Properties = properties;
					Belralio.Settings.CurrentChannel = properties.AvailableChannels?.FirstOrDefault();
				}

				// Not awaited: it runs up to its first await and the rest of this handler
				// continues meanwhile.
				initializeSignalR();
                
                if (Device.RuntimePlatform == Device.Android)
                {
                    // The tracking parameters are requested for the device's MAC address with a
                    // loading indicator, then broadcast as LocationTrackingParametersReceived.
                    LocationTrackingParameters locationTrackingParameters = AsyncHelpers.RunSync(async () => await LocationRepository.GetTrackingParameters(DependencyService.Get<IMacAddressProvider>().MacAddress).ExecuteWithLoading(WmsResources.Loading));
                    MessagingCenter.Send<ApplicationBase, LocationTrackingParameters>(ApplicationBase.Current, Messages.LocationTrackingParametersReceived, locationTrackingParameters);
                }
            });
        }

        protected override void OnStart()
        {
            _isStart = true;
            CrossConnectivity.Current.ConnectivityTypeChanged += CurrentOnConnectivityTypeChanged;
            base.OnStart();
        }

        private void CurrentOnConnectivityTypeChanged(object sender, ConnectivityTypeChangedEventArgs connectivityTypeChangedEventArgs)
        {
            if (!_isStart)
            {
                string status = string.Empty;
                // && binds tighter than ||, so the test is (UWP and reachable) or (Android and
                // connected); any other platform always gets Off.
                if (Device.RuntimePlatform == Device.UWP && IsNetworkReachable || Device.RuntimePlatform == Device.Android && (CrossConnectivity.Current).IsConnected)
                {
                    status = WmsResources.On;
                }
                else
                {
                    status = WmsResources.Off;
                }
                UserDialogs.Instance.Toast(string.Format(WmsResources.ConnectionStatus, status));
            }
            else
            {
                _isStart = false;
            }
            // Sent on every connectivity change, the first one included, even though that one
            // shows no toast.
            MessagingCenter.Send<ApplicationBase>(ApplicationBase.Current, Messages.OperationsInLocalDb);
            MessagingCenter.Send<ApplicationBase>(ApplicationBase.Current, Messages.NeedSync);
        }

        public override void StartRegistrationFlow()
        {
                // The outgoing page drops its MessagingCenter subscriptions first so it stops
                // reacting once replaced.
                if(MainPage is ISubscriber)
                {
                    (MainPage as ISubscriber).UnsubscribeFromMessages();
                }

                MainPage = new AuthenticationPage().WithinNavigationPage();
        }

        public override void GotoMainPage()
        {
            // While the app is inactive the request is only recorded in PendingToOpenMainPage and
            // the page is left as it is.
            if (!IsActive)
            {
                PendingToOpenMainPage = true;
                return;
            }

            // Replacing MainPage is marshalled to the UI thread, where Xamarin.Forms pages must be
            // changed.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (MainPage is ISubscriber)
                {
                    (MainPage as ISubscriber).UnsubscribeFromMessages();
                }
                MainPage = new WmsNavigationPage();
            });
        }

        private async void initializeSignalR()
        {
            try
            {
                var service = SignalServices.CreateServiceForApp(NotificationRecieverAppId);
                // A fresh object per call; the handler captures it and compares it by reference
                // with _signalHandlerToken.
                var token = new object();
                _signalHandlerToken = token;
                service.OnMessageReceived += (o, message) =>
                {
                    // Only the handler attached by the latest sign-in handles messages.
                    if (!ReferenceEquals(token, _signalHandlerToken))
                    {
                        return;
                    }
                    // Payload is deserialized loosely with the push, then re-serialized and read
                    // back as a typed NotificationPayload, with the same date converter at each
                    // step.
                    IncomingPushNotificationEventArgs push = JsonConvert.DeserializeObject<IncomingPushNotificationEventArgs>(message.Message, new Common.Core.Converters.JsonDateTimeConverter());
                    string payloadJSON = JsonConvert.SerializeObject(push.Payload, new Common.Core.Converters.JsonDateTimeConverter());
                    NotificationPayload payload = JsonConvert.DeserializeObject<NotificationPayload>(payloadJSON, new Common.Core.Converters.JsonDateTimeConverter());

					// Each payload is marked Decremental and takes the push's Message text before
					// dispatch.
					payload.NotificationInteractionType = NotificationInteractionType.Decremental;
					payload.Message = push.Message;

					Device.BeginInvokeOnMainThread(() =>
                    {
                        Current.OnIncomingPayload(payload);
                    });
                };
                // Errors from creating or connecting the service end in the catch below, which
                // leaves sign-in running without live messages.
                await service.Connect();
            }
            catch
            {
            }
        }
        
    }
}
