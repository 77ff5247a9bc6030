using Common.Core.ViewModel;
using MobilePlatform.ViewModel;
using Xamarin.Forms;

namespace MobilePlatform
{
    /// <summary>
    /// Entry point for this app; the platform base class reads these overrides to configure
    /// identity, notifications and version checking.
    /// </summary>
    public class App : Wms.App
	{
        public override string AppId => "MOBILITY";

        public override string AppName => "Mobility";

        /// <summary>
        /// Different apps can use the push notifications from one another (for example: Mobility PN's can be handled in Belralio).
        /// This is the appId of the app that will process push notifications sent to current app.
        /// For example, for APP1 this is 'A1', and for APP2 may be 'A2' or 'A1'.
        /// Also we recommend to use same appId in all environments.
        /// </summary>
        public override string NotificationRecieverAppId => "BELRALIO";

        public override bool PushNotificationsEnabled => true;

        public override bool IgnoreGlobalVersionCheck => true;

        protected override void Initialize()
        {
            // Base setup runs first so these registrations replace the platform defaults rather
            // than being overwritten by them.
            base.Initialize();
            // Swaps in the app-specific welcome screen texts wherever the platform resolves the
            // shared view model.
            DependencyService.Register<Common.Core.ViewModel.WelcomeViewModel, MobilePlatform.ViewModel.WelcomeViewModel>();
            DependencyService.Register<Common.Core.Interfaces.ILinkReplacer, Helpers.LinkReplacer>();
        }
	}
}
