/*
 * Declares an empty page that binds to SettingsViewModel through BaseContentPage.
 */
using Common.Core.ViewModel;
using Wms.Resources;
using Wms.View.Settings;
using Wms.ViewModel;
using Xamarin.Forms;

namespace Wms.View.Settings
{
   public class ScanSettingsPageXaml : BaseContentPage<SettingsViewModel>
    {
    }
}
