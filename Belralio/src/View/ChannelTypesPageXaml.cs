/*
 * Non-generic base for ChannelTypesPage that fixes its view model type to ChannelTypesViewModel.
 */
using Belralio.ViewModel;

namespace Belralio.View
{
    public class ChannelTypesPageXaml : BelralioContentPageBase<ChannelTypesViewModel>
    {
		public ChannelTypesPageXaml() { }
    }
}
