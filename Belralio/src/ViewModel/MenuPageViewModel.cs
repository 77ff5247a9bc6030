using System.Collections.ObjectModel;
using System.Linq;
using Belralio.Factory;
using Belralio.Model;
using Common.Core.ViewModel;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    /// <summary>
    /// The side menu: the signed-in user's channels.
    /// </summary>
    public class MenuPageViewModel : BaseViewModel
    {
        public ObservableCollection<UserChannelViewModel> UserChannels { get; } = new ObservableCollection<UserChannelViewModel>();

        /// <summary>
        /// Refills UserChannels from the loaded properties, one change notice per channel.
        /// </summary>
        public void ReloadUserChannels()
        {
            var factory = DependencyService.Get<IUserChannelViewModelFactory>();
            UserChannels.Clear();
            foreach (var channel in Settings.Properties?.AvailableChannels ?? Enumerable.Empty<UserChannel>())
            {
                UserChannels.Add(factory.GetViewModel(channel));
            }
        }
    }
}
