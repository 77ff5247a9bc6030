/*
 * Marker interface fixing the shared view-model factory to string keys and ChannelViewModel.
 */
using Common.Core.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    public interface IChannelViewModelFactory : IViewModelFactory<string, ChannelViewModel>
    {
    }
}
