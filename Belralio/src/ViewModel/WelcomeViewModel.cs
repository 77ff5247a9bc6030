/*
 * Fills the shared welcome screen view model with this app's localized title, description, sign-in
 * prompt and button text.
 */
namespace Belralio.ViewModel
{
    public class WelcomeViewModel : Common.Core.ViewModel.WelcomeViewModel
    {
        public WelcomeViewModel()
        {
            Title = Resources.BelralioResources.Welcome;
            FirstLabelText = Resources.BelralioResources.BelralioDescription;
            SecondLabelText = Resources.BelralioResources.PleaseLogIn;
            AuthButtonText = Resources.BelralioResources.EnterCaps;
        }
    }
}
