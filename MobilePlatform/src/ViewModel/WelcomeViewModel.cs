/*
 * Fills the shared welcome view model's title, second label and login button text from resources;
 * App registers this class in its place.
 */
using MobilePlatform.Properties;

namespace MobilePlatform.ViewModel
{
    public class WelcomeViewModel : Common.Core.ViewModel.WelcomeViewModel
    {
        public WelcomeViewModel()
        {
            this.Title = Resources.Welcome;
            this.SecondLabelText = Resources.LogInSmartInsp;
            this.AuthButtonText = Resources.Login;
        }
    }
}
