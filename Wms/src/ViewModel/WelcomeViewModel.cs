/*
 * Fills the shared welcome view model's title and both greeting lines with localized text from the
 * app resources.
 */
using Common.Core.ViewModel;
using Wms.Resources;

namespace Wms.ViewModel
{
    public class WelcomeViewModel : Common.Core.ViewModel.WelcomeViewModel
    {
        public WelcomeViewModel()
        {
            this.Title = WmsResources.Welcome;
            this.FirstLabelText = WmsResources.FirstGreetingLine;
            this.SecondLabelText = WmsResources.SecondGreetingLine;
        }
    }
}
