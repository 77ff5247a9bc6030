/*
 * Login page bound to AuthenticationViewModel; its only constructor passes the supplied view model
 * to BaseContentPage.
 */
using Common.Core.Properties;
using Common.Core.ViewModel;
using Xamarin.Forms;
using Common.Core.Controls;

namespace Common.Core.View
{
    public class LoginPageXaml : BaseContentPage<AuthenticationViewModel>
    {
        public LoginPageXaml(AuthenticationViewModel viewModel) : base(viewModel)
        {
        }
    }
}
