/*
 * Code-behind for the login screen that passes UI events to the AuthenticationViewModel given to
 * the constructor. Entry focus sets the view model's keyboard flag, and orientation changes are
 * copied into it. Completing the login entry moves focus to the password entry, and completing
 * that runs the Authenticate command. The other sign-in taps either call LoginByOAuth2 or push a
 * separate login page.
 */
using System;
using Common.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.Core.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : LoginPageXaml
    {
        public LoginPage(AuthenticationViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base handler runs first, then the orientation is stored on the view model.
        /// </summary>
        protected override void OnOrientationChanged(Interfaces.DeviceOrientation orientation)
        {
            base.OnOrientationChanged(orientation);
            ViewModel.Orientation = orientation;
        }

        void onFieldFocused(object sender, FocusEventArgs e)
        {
            ViewModel.IsKeyboardVisible = true;
        }

        void onFieldUnfocused(object sender, FocusEventArgs e)
        {
            ViewModel.IsKeyboardVisible = false;
        }

        void onEntryCompleted(object sender, EventArgs e)
        {
            Entry entry = (Entry)sender;
            // Blank or whitespace-only text stops here, so focus does not move and authentication
            // does not run.
            if (string.IsNullOrWhiteSpace(entry.Text))
                return;
            if (entry == LoginEntry)
                PasswordEntry.Focus();
            if (entry == PasswordEntry)
                ViewModel.Authenticate.Execute(null);
        }

        void onAuthBySmsTapped(object sender, EventArgs e)
        {
            authByTempPass(true);
        }

        void onAuthByEmailTapped(object sender, EventArgs e)
        {
            authByTempPass(false);
        }

        /// <summary>
        /// The page is pushed only when TryEstablishSecureConnect returns true. isSms chooses
        /// between the SMS and email versions of AltLoginPage.
        /// </summary>
        async void authByTempPass(bool isSms)
        {
            if (await ViewModel.TryEstablishSecureConnect())
                await Navigation.PushAsync(new AltLoginPage(isSms));
        }

        void onAuthByGoogleTapped(object sender, EventArgs e)
        {
            ViewModel.LoginByOAuth2(3);
        }

        void onAuthByFacebookTapped(object sender, EventArgs e)
        {
            ViewModel.LoginByOAuth2(4);
        }

        async void onAuthBySignatureTapped(object sender, EventArgs e)
        {            
            if (await ViewModel.TryEstablishSecureConnect())
                await Navigation.PushAsync(new SignatureLoginPage());
        }
    }
}
