/*
 * Marker interface fixing the shared view-model factory to int keys and HubListViewModel.
 */
using Common.Core.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    public interface IHubListViewModelFactory : IViewModelFactory<int, HubListViewModel>
    {
    }
}
