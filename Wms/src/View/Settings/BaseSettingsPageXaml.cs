/*
 * Declares a tabbed page bound to SettingsViewModel with only an empty constructor.
 */
using Common.Core.ViewModel;
using Wms.ViewModel;
using Xamarin.Forms;

namespace Wms.View.Settings
{
    public class BaseSettingsPageXaml : BaseTabbedPage<SettingsViewModel>
    {
        public BaseSettingsPageXaml()
        {
        }
    }
}
