/*
 * Holds the small pages of the sign-in flow. The welcome page binds its texts to a
 * WelcomeViewModel taken from DependencyService and pushes the authentication page. The
 * authentication page hands its own view model to the server-settings page. The alternative
 * sign-in page binds its fields to AltLoginViewModel and finishes the sign-in when a
 * MessagingCenter message arrives.
 */
using Common.Core.Properties;
using Common.Core.ViewModel;
using Xamarin.Forms;

namespace Common.Core.View
{
    /// <summary>
    /// The sign-in page the apps open: the login page with its own view model, and a toolbar entry to
    /// the server addresses, which share that view model.
    /// </summary>
    public class AuthenticationPage : LoginPage
    {
        public AuthenticationPage() : base(new AuthenticationViewModel())
        {
            // The toolbar action passes this page's ViewModel instance, not a new one, so both
            // pages work on the same view model.
            ToolbarItems.Add(new ToolbarItem(Properties.Resources.ServerSettings, null,
                async () => await Navigation.PushAsync(new UrlSettingsPage(ViewModel))) { AutomationId = "UrlSettingsBtn" });
        }
    }

    /// <summary>
    /// The error page with a message of the caller's.
    /// </summary>
    public class ErrorPage : NetworkConnectionError
    {
        public ErrorPage(string message)
        {
            ViewModel.ErrorMessage = message;
        }
    }

    /// <summary>
    /// Offers a parameterless constructor and one that hands an existing view model to the base.
    /// </summary>
    public class UrlSettingsPageXaml : BaseContentPage<UrlSettingsViewModel>
    {
        public UrlSettingsPageXaml()
        {
        }

        public UrlSettingsPageXaml(UrlSettingsViewModel viewModel) : base(viewModel)
        {
        }
    }

    /// <summary>
    /// The greeting before sign-in, with the texts of the app's WelcomeViewModel.
    /// </summary>
    public class WelcomePage : BaseContentPage<WelcomeViewModel>
    {
        /// <summary>
        /// NewInstance gets a fresh WelcomeViewModel each time this page is built, so pages never
        /// share one.
        /// </summary>
        public WelcomePage() : base(DependencyService.Get<WelcomeViewModel>(DependencyFetchTarget.NewInstance))
        {
            // The bindings use nameof against the view model's properties, so renaming a property
            // there keeps these bindings in step.
            this.SetBinding(TitleProperty, nameof(WelcomeViewModel.Title));
            var first = new Label { HorizontalTextAlignment = TextAlignment.Center, FontSize = 20 };
            first.SetBinding(Label.TextProperty, nameof(WelcomeViewModel.FirstLabelText));
            var second = new Label { HorizontalTextAlignment = TextAlignment.Center };
            second.SetBinding(Label.TextProperty, nameof(WelcomeViewModel.SecondLabelText));
            var signIn = new Button { AutomationId = "WelcomeSignInBtn" };
            signIn.SetBinding(Button.TextProperty, nameof(WelcomeViewModel.AuthButtonText));
            // Each tap pushes a new AuthenticationPage, which has its own fresh view model.
            signIn.Clicked += async (sender, args) => await Navigation.PushAsync(new AuthenticationPage());
            Content = new StackLayout { Padding = 20, VerticalOptions = LayoutOptions.Center, Children = { first, second, signIn } };
        }
    }

    /// <summary>
    /// Sign-in with a temporary password sent by SMS or e-mail.
    /// </summary>
    public class AltLoginPage : BaseContentPage<AltLoginViewModel>
    {
        public AltLoginPage(bool isSms)
        {
            // Sets SMS or e-mail mode on the view model; the fields below only bind to its
            // properties.
            ViewModel.IsSms = isSms;
            this.SetBinding(TitleProperty, nameof(AltLoginViewModel.Title));

            var id = new Entry { AutomationId = "AltLoginId" };
            id.SetBinding(Entry.TextProperty, nameof(AltLoginViewModel.Id));
            id.SetBinding(Entry.PlaceholderProperty, nameof(AltLoginViewModel.IdPlaceholder));
            id.SetBinding(InputView.KeyboardProperty, nameof(AltLoginViewModel.IdKeyboard));
            var send = new Button { AutomationId = "AltLoginSend" };
            send.SetBinding(Button.TextProperty, nameof(AltLoginViewModel.SendText));
            send.SetBinding(Button.CommandProperty, nameof(AltLoginViewModel.Send));
            send.SetBinding(BackgroundColorProperty, nameof(AltLoginViewModel.ButtonColor));
            var message = new Label();
            message.SetBinding(Label.TextProperty, nameof(AltLoginViewModel.Message));
            var password = new Entry { IsPassword = true, AutomationId = "AltLoginPassword" };
            password.SetBinding(Entry.TextProperty, nameof(AltLoginViewModel.Password));
            password.SetBinding(Entry.PlaceholderProperty, nameof(AltLoginViewModel.PasswordPlaceholder));
            // The password field and the sign-in button stay hidden until IsSent is true, so the
            // user sends the identifier first and then enters the temporary password.
            password.SetBinding(IsVisibleProperty, nameof(AltLoginViewModel.IsSent));
            var signIn = new Button { Text = Properties.Resources.Login, AutomationId = "AltLoginSignIn" };
            signIn.SetBinding(Button.CommandProperty, nameof(AltLoginViewModel.SignIn));
            signIn.SetBinding(IsVisibleProperty, nameof(AltLoginViewModel.IsSent));
            Content = new StackLayout { Padding = 20, Children = { id, send, message, password, signIn } };

            // A confirmed temporary password completes the sign-in.
            MessagingCenter.Subscribe<ApplicationBase>(this, "AuthenticatedByTempPass", sender =>
            {
                // Unsubscribes before acting, so a repeated message cannot complete the sign-in
                // twice. The subscription is removed only when this message arrives.
                MessagingCenter.Unsubscribe<ApplicationBase>(this, "AuthenticatedByTempPass");
                // Completion is announced before the main page is opened.
                MessagingCenter.Send(ApplicationBase.Current, ApplicationBase.AuthenticationComplete);
                ApplicationBase.Current.GotoMainPage();
            });
        }
    }
}
