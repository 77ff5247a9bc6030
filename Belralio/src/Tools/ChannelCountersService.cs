/*
 * Adjusts the profile counters shown for the current channel by one: each static method resolves
 * the profile view model factory from DependencyService, fetches the view model for
 * Settings.CurrentChannelCode, and increments or decrements one of HubsQt, FollowingQt or
 * FavoritesCount in place. No state is kept here; the counter lives on the returned view model.
 */
using Belralio.Factory;
using Xamarin.Forms;

namespace Belralio.Tools
{
    public class ChannelCountersService
    {
        public static void DecrementUserProfileHubsQt()
        {
            // The factory is resolved on every call rather than stored, so whatever is registered
            // at that moment is used.
            var profileFactory = DependencyService.Get<IProfileViewModelFactory>();
            profileFactory.GetViewModel(Settings.CurrentChannelCode).HubsQt--;
        }

        public static void IncrementUserProfileFollowingQt()
        {
            var profileFactory = DependencyService.Get<IProfileViewModelFactory>();
            profileFactory.GetViewModel(Settings.CurrentChannelCode).FollowingQt++;
        }

        public static void DecrementUserProfileFollowingQt()
        {
            var profileFactory = DependencyService.Get<IProfileViewModelFactory>();
            profileFactory.GetViewModel(Settings.CurrentChannelCode).FollowingQt--;
        }

        public static void DecrementUserProfileFavoriteQt()
        {
            var profileFactory = DependencyService.Get<IProfileViewModelFactory>();
            profileFactory.GetViewModel(Settings.CurrentChannelCode).FavoritesCount--;
        }

        public static void IncrementUserProfileHubsQt()
        {
            var profileFactory = DependencyService.Get<IProfileViewModelFactory>();
            profileFactory.GetViewModel(Settings.CurrentChannelCode).HubsQt++;
        }
    }
}
