/*
 * Declares a settings page whose constructor only builds its layout from markup.
 */
using Wms.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Wms.View.Settings
{
    public partial class ScanSettingsPage : ScanSettingsPageXaml
    {
        public ScanSettingsPage ()
        {
            // Builds the controls declared in the page's XAML; without it the page is empty.
            InitializeComponent ();
        }	
	}
}
