/*
 * Adds to the string-keyed view model factory a lookup taking a UserChannel directly.
 */
using Common.Core.Factory;
using Belralio.ViewModel;
using Belralio.Model;

namespace Belralio.Factory {

        public interface IUserChannelViewModelFactory : IViewModelFactory<string,UserChannelViewModel> {

        UserChannelViewModel GetViewModel(UserChannel userChannel);

        }

}
