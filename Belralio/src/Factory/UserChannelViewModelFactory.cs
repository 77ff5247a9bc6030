/*
 * Wraps a user channel in a view model through the base's string-keyed lookup, using the channel
 * code as key and a lambda to build it.
 */
using Common.Core.Factory;
using Belralio.Model;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    internal class UserChannelViewModelFactory : ViewModelFactoryBase<string, UserChannelViewModel>, IUserChannelViewModelFactory
    {
        public UserChannelViewModel GetViewModel(UserChannel userChannel)
        {
            return GetViewModel(userChannel.Code, () => new UserChannelViewModel(userChannel));
        }
    }
}
