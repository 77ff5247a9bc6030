/*
 * Builds the signature-key sign-in form and reuses it to add a secure gateway address. The
 * protected constructor creates the centre picker, key picker, key label and password field,
 * places them in KeyFields and starts listing the key files; each page puts KeyFields into its own
 * layout. The public page adds a sign-in button and reacts to SignedIn. The secure page adds
 * gateway fields and a button that calls Connect and closes the page on success.
 */
using System.IO;
using System.Linq;
using Common.Core.Properties;
using Common.Core.ViewModel;
using Common.EUSign.Model;
using PCLStorage;
using Xamarin.Forms;

namespace Common.Core.View
{
    /// <summary>
    /// Sign-in with a signature key: certification centre, key file, password.
    /// </summary>
    public class SignatureLoginPage : BaseContentPage<SignatureLoginViewModel>
    {
        public SignatureLoginPage() : this(null)
        {
            // Subscribed here, not in the protected constructor, so SecureConnectionPage never
            // moves to the main page after a sign-in.
            ViewModel.SignedIn += (sender, args) =>
            {
                MessagingCenter.Send(ApplicationBase.Current, ApplicationBase.AuthenticationComplete);
                ApplicationBase.Current.GotoMainPage();
            };
            Content = new StackLayout { Padding = 20, Children = { KeyFields, SignInButton(ViewModel.SignIn) } };
        }

        protected SignatureLoginPage(SignatureLoginViewModel viewModel) : base(viewModel)
        {
            Title = Properties.Resources.Certificate;
            var centres = new Picker { Title = Properties.Resources.Certificate, AutomationId = "KccPicker", ItemsSource = ViewModel.KCCsNames };
            centres.SelectedIndexChanged += (sender, args) =>
            {
                // The picker reports -1 when nothing is selected. The index is used directly on
                // KCCs, so KCCsNames must list the centres in the same order.
                if (centres.SelectedIndex >= 0)
                    ViewModel.CertificationCenter = ViewModel.KCCs[centres.SelectedIndex];
            };
            // Preselects a centre the view model already holds; without one, the picker starts
            // empty.
            if (ViewModel.CertificationCenter != null)
                centres.SelectedIndex = ViewModel.GetCurrentCenterIndex();

            var keys = new Picker { Title = Properties.Resources.Key, AutomationId = "KeyPicker" };
            // Bound rather than assigned, unlike the centre picker, so the list follows later
            // changes to KeysNames, such as once the files have loaded.
            keys.SetBinding(Picker.ItemsSourceProperty, nameof(SignatureLoginViewModel.KeysNames));
            keys.SelectedIndexChanged += async (sender, args) =>
            {
                if (keys.SelectedIndex < 0)
                    return;
                // The index is used directly on KeysFiles, so it must be in the same order as
                // KeysNames.
                var file = ViewModel.KeysFiles[keys.SelectedIndex];
                ViewModel.KeyFile = file;
                // KeyFile is set at once, but Key is set only after the whole file has been read
                // into memory.
                using (var stream = await file.OpenAsync(PCLStorage.FileAccess.Read))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    ViewModel.Key = new PrivateKey { KeyData = memory.ToArray(), Name = file.Name };
                }
            };
            var keyName = new Label();
            keyName.SetBinding(Label.TextProperty, nameof(SignatureLoginViewModel.KeyName));
            var password = new Entry { IsPassword = true, Placeholder = Properties.Resources.UserPassword, AutomationId = "KeyPassword" };
            password.SetBinding(Entry.TextProperty, nameof(SignatureLoginViewModel.Password));
            KeyFields = new StackLayout { Children = { centres, keys, keyName, password } };
            // Not awaited: the constructor returns before the files are listed.
            loadKeys();
        }

        protected StackLayout KeyFields { get; }

        /// <summary>
        /// Shared by both pages; the secure page replaces its text afterwards.
        /// </summary>
        protected static Button SignInButton(Command command) => new Button { Text = Properties.Resources.Login, Command = command, AutomationId = "SignatureSignIn" };

        /// <summary>
        /// The key files are those in the device's local storage.
        /// </summary>
        async void loadKeys()
        {
            // Lists every file in local storage, with no filter on name or type.
            var files = await FileSystem.Current.LocalStorage.GetFilesAsync();
            ViewModel.KeysFiles = files.ToList();
        }
    }

    /// <summary>
    /// A secure gateway address: the gateway, its port, the web service address behind it, and the key
    /// that opens the tunnel.
    /// </summary>
    public class SecureConnectionPage : SignatureLoginPage
    {
        public SecureConnectionPage(SecureConnectionViewModel viewModel) : base(viewModel)
        {
            Title = Properties.Resources.AddSecureConnection;
            var title = new Entry { Placeholder = Properties.Resources.AddSecureConnection, AutomationId = "SecureTitle" };
            title.SetBinding(Entry.TextProperty, nameof(SecureConnectionViewModel.Title));
            var gateway = new Entry { Placeholder = Properties.Resources.SecureGateway, AutomationId = "SecureGateway" };
            gateway.SetBinding(Entry.TextProperty, nameof(SecureConnectionViewModel.GatewayAddress));
            var port = new Entry { Placeholder = Properties.Resources.SecureGatewayPort, Keyboard = Keyboard.Numeric, AutomationId = "SecurePort" };
            port.SetBinding(Entry.TextProperty, nameof(SecureConnectionViewModel.GatewayPort));
            var url = new Entry { Placeholder = Properties.Resources.WebServiceAddress, AutomationId = "SecureUrl" };
            url.SetBinding(Entry.TextProperty, nameof(SecureConnectionViewModel.WebServiceUrl));
            var connect = SignInButton(new Command(async () =>
            {
                // When Connect returns false the page stays open, and the entered fields remain
                // for another try.
                if (await viewModel.Connect())
                    await Navigation.PopAsync();
            }));
            connect.Text = Properties.Resources.AddConnection;
            Content = new ScrollView { Content = new StackLayout { Padding = 20, Children = { title, gateway, port, url, KeyFields, connect } } };
        }
    }
}
