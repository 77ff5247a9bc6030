/*
 * View model factory keyed by int, with all behavior from its base.
 */
using Common.Core.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    public class HubListViewModelFactory : ViewModelFactoryBase<int, HubListViewModel>, IHubListViewModelFactory
    {
    }
}
