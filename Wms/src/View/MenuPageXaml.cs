/*
 * Declares a content page bound to MenuViewModel that adds nothing beyond an empty constructor.
 */
using Common.Core.ViewModel;
using Wms.Tools;
using Wms.ViewModel;
using Xamarin.Forms;

namespace Wms.View
{
    public class MenuPageXaml : BaseContentPage<MenuViewModel>
    {
        public MenuPageXaml()
        {
        }
    }
}
