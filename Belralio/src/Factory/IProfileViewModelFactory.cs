/*
 * Marker interface fixing the shared view-model factory to string keys and ProfileViewModel.
 */
using Common.Core.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    public interface IProfileViewModelFactory : IViewModelFactory<string, ProfileViewModel>
    {
    }
}
