using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    /// <summary>
    /// Non-generic base so XAML can derive from BelralioContentPageBase with HubListViewModel as the
    /// type argument.
    /// </summary>
    public class HubListChannelsEditPageXaml : BelralioContentPageBase<HubListViewModel>
    {
        public HubListChannelsEditPageXaml(HubListViewModel viewModel)
            :base(viewModel)
        {
        }
    }
}
