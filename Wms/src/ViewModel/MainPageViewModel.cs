/*
 * View model for the main page; it only sets a fixed title.
 */
using Common.Core.ViewModel;

namespace Wms.ViewModel
{
    public class MainPageViewModel : BaseViewModel
    {
        public MainPageViewModel()
        {
            this.Title = "WMS";
        }
    }
}
