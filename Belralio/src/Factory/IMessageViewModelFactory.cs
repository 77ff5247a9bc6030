/*
 * Marker interface fixing the shared view-model factory to string keys and MessageViewModel.
 */
using Common.Core.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    public interface IMessageViewModelFactory : IViewModelFactory<string, MessageViewModel>
    {
    }
}
