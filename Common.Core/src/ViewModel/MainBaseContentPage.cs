using System.Collections.Generic;
using System.Linq;
using Common.Core.Interfaces;
using Common.Core.WebService;
using Plugin.Settings;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
    /// <summary>
    /// The base of the app's pages: OnLoaded once the first appearance is done, page tracking and tips on each,
    /// orientation changes, and incoming payloads while the page lives.
    /// </summary>
    public class MainBaseContentPage : ContentPage, ISubscriber
    {
        DeviceOrientation? _orientation;

        public bool HasInitialized { get; private set; }

        public class TipInfo
        {
            public string Title { get; set; }

            public string Description { get; set; }
        }

        protected virtual List<TipInfo> Tips => new List<TipInfo>();

        protected virtual string TipsKey => GetType().FullName;

        public MainBaseContentPage()
        {
            MessagingCenter.Subscribe<ApplicationBase, NotificationPayload>(this, ApplicationBase.IncomingPayloadReceived,
                (app, payload) => OnIncomingPayload(payload));
            // Appearing is raised after the whole OnAppearing chain, so a page's own appearing work (e.g. the
            // comments' first read) has started before its first load, rather than racing it.
            Appearing += (sender, args) => loadOnce();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            TrackPage();
        }

        void loadOnce()
        {
            if (HasInitialized)
                return;
            HasInitialized = true;
            OnLoaded();
            showTips();
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void TrackPage()
        {
        }

        protected virtual Dictionary<string, string> GetTrackMetadata() => new Dictionary<string, string>();

        protected virtual void OnIncomingPayload(NotificationPayload payload)
        {
        }

        protected virtual void OnOrientationChanged(DeviceOrientation orientation)
        {
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            var orientation = width > height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
            if (_orientation == orientation)
                return;
            _orientation = orientation;
            OnOrientationChanged(orientation);
        }

        public virtual void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, ApplicationBase.IncomingPayloadReceived);
        }

        /// <summary>
        /// Ends the session and returns to sign-in.
        /// </summary>
        public async void LogoutUser()
        {
            await LoginHelper.Logout();
            Device.BeginInvokeOnMainThread(() => ApplicationBase.Current.StartRegistrationFlow());
        }

        /// <summary>
        /// Each page's tips are shown once, one after another, while the study mode of the settings ("show_tips") is on.
        /// </summary>
        async void showTips()
        {
            var tips = Tips;
            var key = "tips_" + TipsKey;
            if (tips == null || !tips.Any() || CrossSettings.Current.GetValueOrDefault(key, false) || !CrossSettings.Current.GetValueOrDefault("show_tips", true))
                return;
            CrossSettings.Current.AddOrUpdateValue(key, true);
            foreach (var tip in tips)
                await DisplayAlert(tip.Title, tip.Description, Properties.Resources.Done);
        }
    }
}
