using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.View;
using Common.Core.ViewModel;
using Common.Core.WebService;
using Common.EUSign;
using FrazzApps.Xamarin.AnalyticsConnector;
using Plugin.Connectivity;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace Common.Core
{
    /// <summary>
    /// The app's life: registrations in Initialize, then the start decision (a stored session signs in
    /// silently and opens the main page, none starts the registration flow), activity, network state,
    /// incoming payloads and the barcode scanner.
    /// </summary>
    public abstract class ApplicationBase : Application
    {
        public const string AuthenticationComplete = "AuthenticationComplete";
        public const string UrlChanged = "UrlChanged";
        public const string LocationTrackingParametersReceived = "LocationTrackingParametersReceived";
        public const string HubAdded = "HubAdded";
        public const string OpenChannelAction = "OpenChannelAction";
        public const string IncomingPayloadReceived = "IncomingPayloadReceived";
        public const string NetworkReachableChanged = "NetworkReachableChanged";
        public const string ScanBarcode = "ScanBarcode";

        public static new ApplicationBase Current => Application.Current as ApplicationBase;

        public static bool IsNetworkReachable => CrossConnectivity.Current.IsConnected;

        public static GoogleAnalytics GoogleAnalytics { get; set; }

        public virtual string AppId => string.Empty;

        public virtual string AppName => AppId;

        public virtual string NotificationRecieverAppId => AppId;

        public virtual bool PushNotificationsEnabled => false;

        public virtual bool IgnoreGlobalVersionCheck => false;

        public virtual bool ShowAddSecureConnection => true;

        public virtual bool AllowQrAuth => false;

        public virtual bool AllowSmsAuth => true;

        public virtual bool AllowEmailAuth => true;

        public virtual bool AllowGoogleAuth => true;

        public virtual bool AllowFacebookAuth => true;

        public virtual bool AllowSignatureAuth => true;

        public virtual bool AllowForgotPassword => true;

        public virtual Color MainAppColor => Color.FromHex("#1E88E5");

        public virtual string DatabaseStorage => AppId;

        public bool IsActive { get; private set; }

        public bool PendingToOpenMainPage { get; set; }

        protected ApplicationBase()
        {
            Initialize();
            InitGoogleAnalytics();
            if (Settings.IsAutenticated)
                startFromStoredSession();
            else
                StartRegistrationFlow();
        }

        protected virtual void Initialize()
        {
            CrossConnectivity.Current.ConnectivityTypeChanged += (sender, args) => Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send(this, NetworkReachableChanged, args.IsConnected);
                if (Settings.CheckNetworkStatus)
                    showNetworkError(!args.IsConnected);
            });
            MessagingCenter.Subscribe<ApplicationBase, Action<string>>(this, ScanBarcode, (sender, onScanned) => openScanner(onScanned));
        }

        public virtual void InitGoogleAnalytics()
        {
        }

        /// <summary>
        /// Shows the welcome screen; its sign-in button opens the authentication page.
        /// </summary>
        public virtual void StartRegistrationFlow()
        {
            if (MainPage is ISubscriber subscriber)
                subscriber.UnsubscribeFromMessages();
            MainPage = new WelcomePage().WithinNavigationPage();
        }

        public virtual void GotoMainPage()
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            activate();
        }

        protected override void OnResume()
        {
            base.OnResume();
            activate();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            IsActive = false;
        }

        void activate()
        {
            IsActive = true;
            if (!PendingToOpenMainPage)
                return;
            PendingToOpenMainPage = false;
            GotoMainPage();
        }

        /// <summary>
        /// The stored ticket is checked with the server (or a remembered account signs in again);
        /// success completes the authentication, failure falls back to the registration flow.
        /// </summary>
        async void startFromStoredSession()
        {
            MainPage = new ContentPage();
            LoginInfo info = null;
            try
            {
                // As every sign-in does, a saved secure gateway is opened first.
                if (Settings.IsSecureConnection && !SignatureManager.IsSecureClientRunning())
                    await ConnectionHelper.EstablishSecureConnection(Settings.Url);
                info = await LoginHelper.TryLoginFromCurrentSessionOrSecureStorage();
            }
            catch (Exception e)
            {
                TrackException(e);
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                if (info != null && info.Success)
                    GotoMainPage();
                else
                    StartRegistrationFlow();
            });
        }

        /// <summary>
        /// While the network is off, the network error page lies over the app.
        /// </summary>
        void showNetworkError(bool show)
        {
            var navigation = MainPage?.Navigation;
            var shown = navigation?.ModalStack.LastOrDefault() is NetworkConnectionError;
            if (show && !shown)
                navigation?.PushModalAsync(new NetworkConnectionError());
            else if (!show && shown)
                navigation.PopModalAsync();
        }

        public void OnIncomingPayload(NotificationPayload payload)
        {
            // A payload read from the push's JSON keeps its URI as text; its receivers take a Uri.
            if (payload.Payload != null && payload.Payload.TryGetValue("URI", out var uri) && uri is string text)
                payload.Payload["URI"] = new Uri(text);
            MessagingCenter.Send(this, IncomingPayloadReceived, payload);
        }

        public void ShowToast(string text)
        {
            UserDialogs.Instance.Toast(text);
        }

        public static void TrackException(Exception exception)
        {
            System.Diagnostics.Debug.WriteLine(exception);
        }

        /// <summary>
        /// Opens the scanner over the current page; each new code goes to the caller's action, and the
        /// scanner closes after the first one unless re-scanning is on.
        /// </summary>
        void openScanner(Action<string> onScanned)
        {
            var scanner = new CustomZXingScannerPage(scanningOptions());
            scanner.OnScanResult += result => Device.BeginInvokeOnMainThread(async () =>
            {
                if (result == null || !scanner.ScannedQr.Add(result.Text))
                    return;
                if (Settings.SoundOnScan)
                    DependencyService.Get<IScanSound>()?.Play();
                if (!Settings.ReScan)
                {
                    scanner.IsScanning = false;
                    await MainPage.Navigation.PopModalAsync();
                }
                onScanned?.Invoke(result.Text);
            });
            Device.BeginInvokeOnMainThread(() => MainPage.Navigation.PushModalAsync(scanner));
        }

        /// <summary>
        /// The formats that the Scan settings allow; all when AvailableAllBarcodeFormats is on.
        /// </summary>
        static MobileBarcodeScanningOptions scanningOptions()
        {
            var options = new MobileBarcodeScanningOptions();
            if (Settings.AvailableAllBarcodeFormats)
                return options;
            if (Settings.QrCodeAvailable)
                options.PossibleFormats.Add(BarcodeFormat.QR_CODE);
            if (Settings.Barcode128Available)
                options.PossibleFormats.Add(BarcodeFormat.CODE_128);
            if (Settings.BarcodeEAN13Available)
                options.PossibleFormats.Add(BarcodeFormat.EAN_13);
            if (Settings.BarcodeEAN8Available)
                options.PossibleFormats.Add(BarcodeFormat.EAN_8);
            return options;
        }
    }
}
