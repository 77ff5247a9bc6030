/*
 * On construction this only sets the page title to the print title resource; there is no other
 * behavior.
 */
using Common.Core.ViewModel;
using Newtonsoft.Json.Linq;
using Wms.Model;
using Wms.Repository;
using Xamarin.Forms;
using Wms.Resources;

namespace Wms.ViewModel
{
    public class LocalPrintViewModel : BaseViewModel
    {
        public LocalPrintViewModel()
        {
            Title = WmsResources.PrintTitle;
        }
    }
}
