/*
 * Channel list page preset to search mode, using the current channel code from Settings.
 */
using Belralio.ViewModel;

namespace Belralio.View
{
	public class SearchChannelsPage : ChannelListPage
    {
		public SearchChannelsPage() :
		base(ChannelViewType.SearchChannels, Settings.CurrentChannelCode)
		{
		}
    }
}
