/*
 * Builds a tabbed settings page from its markup and then adds three child pages for main, print
 * and scan settings, each titled from localized resources.
 */
using Common.Core.ViewModel;
using Wms.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Wms.View.Settings
{
    public partial class BaseSettingsPage
    {
        private bool _pendingToReread;

        public BaseSettingsPage()
        {
            // The markup has to load before the child pages are added.
            this.InitializeComponent();
            var mainSettingsPage = new MainSettingsPage
            {
                Title = WmsResources.MainSettings
            };

            var printSettingsPage = new PrintSettingsPage
            {
                Title = WmsResources.PrintSettings
            };

            var scanSettingsPage = new ScanSettingsPage
            {
                Title = WmsResources.ScanSettings
            };

            // The tabs appear in the order they are added.
            Children.Add(mainSettingsPage);
            Children.Add(printSettingsPage);
            Children.Add(scanSettingsPage);
        }
    }
}
