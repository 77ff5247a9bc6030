/*
 * Channel page typed to ChannelViewModel; one constructor passes a given view model to the base
 * page.
 */
using Xamarin.Forms;
using Belralio.ViewModel;

namespace Belralio.View
{
	public class ChannelPageXaml : BelralioContentPageBase<ChannelViewModel>
    {
		public ChannelPageXaml()
        {
        }

		public ChannelPageXaml(ChannelViewModel viewModel) : base(viewModel)
        { 
        }
    }
}
