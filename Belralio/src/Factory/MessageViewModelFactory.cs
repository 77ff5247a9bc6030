/*
 * View model factory keyed by string, with all behavior from its base.
 */
using Common.Core.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    internal class MessageViewModelFactory : ViewModelFactoryBase<string, MessageViewModel>, IMessageViewModelFactory
    {
    }
}
