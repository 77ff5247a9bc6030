/*
 * Adds app-level page tracking on top of the shared base page. After the base tracking runs, it
 * sends the page's runtime type name, the current channel code and the track metadata to the
 * properties repository.
 */
using Common.Core.ViewModel;
using Xamarin.Forms;
using Common.Core;

namespace Belralio.View
{
    public class BelralioContentPageBase<TViewModel> : BaseContentPage<TViewModel> where TViewModel : BaseViewModel, new()
    {
        public BelralioContentPageBase()
        {
        }

        public BelralioContentPageBase(TViewModel viewModel) : base(viewModel)
        {
        }

        protected override void TrackPage()
        {
            base.TrackPage();

            // The setting gates only the repository call, because base tracking has already run.
            if (!Belralio.Settings.TrackPages)
                return;
            
            // Any exception from the reachability check or the repository call is discarded, so
            // TrackPage never throws.
            try
            {
                if (ApplicationBase.IsNetworkReachable)
                {
                    Belralio.Repository.PropertiesRepository.TrackPage(Belralio.Settings.CurrentChannelCode, GetType().Name, GetTrackMetadata());
                }
            }
            catch { }
        }
    }
}
