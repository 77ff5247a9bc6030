/*
 * Covers Common.Core screens reached before sign-in: the secure gateway form and its tunnel, the
 * network error page, and the single and multi user pickers. The gateway test fills the form step
 * by step, checking that each missing or invalid field is refused before a full form connects
 * through a localhost tunnel. The picker test pushes the pages itself onto the main page's
 * navigation. It does this on the main thread and drives their autocomplete boxes directly, then
 * checks the events raised and the navigation stack.
 */
namespace Mobility.Tests
{
    using System.IO;
    using System.Linq;
    using Common.Core.Properties;
    using Xunit;

    /// <summary>
    /// Common.Core's own screens that the apps reach before sign-in.
    /// </summary>
    [Collection("phone")]
    public class CoreTests : PhoneTest
    {
        /// <summary>
        /// Starts Belralio with no session and walks from the welcome screen to the
        /// secure-connection form, returning that screen.
        /// </summary>
        string openSecureConnection()
        {
            Start("belralio");
            Phone.Tap("WelcomeSignInBtn");
            Phone.Tap("UrlSettingsBtn");
            return Phone.Tap("AddSecurityUrlBtn");
        }

        [Fact]
        public void C12_SecureGateway_ConnectsThroughTheTunnelAndSignsIn_EmptyGatewayIsNotSpecified()
        {
            // The key picker offers the file written into the keys folder, picked below as
            // ivan-key.
            Directory.CreateDirectory(Path.Combine(DataFolder, "keys"));
            File.WriteAllText(Path.Combine(DataFolder, "keys", "ivan-key"), "key");
            openSecureConnection();
            Phone.Type("SecureTitle", "Secure");
            Phone.Pick("KccPicker", "0");
            Phone.Pick("KeyPicker", "ivan-key");
            Phone.Tap("SignatureSignIn");
            // With no gateway typed, sign-in stops with a notice saying the gateway is not
            // specified.
            Assert.Contains(Phone.Notices, n => n.Contains(Resources.SecureGateway + " " + Resources.NotSpecifiedLower));

            Phone.Type("SecureGateway", "127.0.0.1");
            // The value 80,80 is not a valid port, so the port is refused next even though the
            // gateway is now set.
            Phone.Type("SecurePort", "80,80");
            Phone.Tap("SignatureSignIn");
            Assert.Contains(Phone.Notices, n => n.Contains(Resources.SecureGatewayPort + " " + Resources.NotSpecifiedLower));

            // The real port is read from the server's address so the tunnel can reach it.
            var port = new System.Uri(Url).Port.ToString();
            Phone.Type("SecurePort", port);
            Phone.Type("SecureUrl", Url);
            var screen = Phone.Tap("SignatureSignIn");

            Assert.Contains(Phone.Notices, n => n.Contains(Resources.SuccessfullyConnected));
            Assert.Contains("(user_security.png) | Secure", screen);
            Assert.StartsWith("http://localhost:", Common.Core.Helpers.Settings.Url);
            // After connecting, Settings.Url points to localhost on a port other than the server's
            // own, which shows requests now go through the tunnel.
            Assert.NotEqual(port, new System.Uri(Common.Core.Helpers.Settings.Url).Port.ToString());
            var tunnel = Common.Core.Helpers.Settings.Url;

            Phone.Back();
            Phone.Type("LoginEntry", "petr");
            Phone.Type("PasswordEntry", "petr123");
            Phone.Tap("AuthButton");
            // User 3 is petr, and his active session shows the sign-in went through the tunnel.
            Assert.Contains(Store.Sessions.Values, s => s.Active && s.UserId == "3");

            // A restart: the tunnel has ended; the stored session signs in through a new one on another port.
            Assert.DoesNotContain("#AuthButton", Start("belralio", presetUrl: false));
            Assert.NotEqual(tunnel, Common.Core.Helpers.Settings.Url);
        }

        [Fact]
        public void C24_NetworkErrorPage_ShowsWhileTheNetworkIsOff()
        {
            Start("belralio");
            // Turning the network off returns the screen with the connection error text.
            var screen = Phone.Network(false);
            Assert.Contains(Resources.ConnectionErrorLongText, screen);

            screen = Phone.Network(true);
            Assert.DoesNotContain(Resources.ConnectionErrorLongText, screen);
            Assert.Contains("#WelcomeSignInBtn", screen);
        }

        /// <summary>
        /// The user pickers, which no page of the first commit opens yet, pushed over Mobility's main page as a
        /// caller would: a picked user is handed back and the page closes; Done with nobody picked keeps the
        /// multi picker open.
        /// </summary>
        [Fact]
        public void C22_UserPickers_HandBackThePickedUsers_EmptyMultiPickStays()
        {
            SignInToMobility();
            // These two users are the only candidates the pickers are given.
            var users = new Common.Core.Tools.ObservableCollectionFast<Common.Core.Model.User>();
            users.Add(new Common.Core.Model.User { Name = "Ivan Petrov" });
            users.Add(new Common.Core.Model.User { Name = "Maria Ivanova" });
            // The pages are pushed onto the Detail navigation of the main MasterDetailPage, the
            // same stack the assertions inspect.
            var navigation = ((Xamarin.Forms.MasterDetailPage)Xamarin.Forms.Application.Current.MainPage).Detail.Navigation;
            Syncfusion.SfAutoComplete.XForms.SfAutoComplete box(Xamarin.Forms.Page page) =>
                (Syncfusion.SfAutoComplete.XForms.SfAutoComplete)page.FindByName("autoComplete");

            Common.Core.View.ChooseUserPage single = null;
            Common.Core.Model.User picked = null;
            // The page is created and pushed on the main thread through OnMain.
            OnMain(() =>
            {
                single = new Common.Core.View.ChooseUserPage(users);
                single.OnUserChoosed += (sender, e) => picked = e.CurrentUser;
                navigation.PushAsync(single);
            });
            Assert.Contains("== < " + Resources.ChooseUser, Phone.Screen());
            // Selecting in the autocomplete box is what picks a user: the handler receives that
            // same object and the page leaves the stack.
            OnMain(() => box(single).Select(users[1]));
            Assert.Same(users[1], picked);
            Assert.DoesNotContain(single, navigation.NavigationStack);

            Common.Core.View.ChooseUsersPage multi = null;
            System.Collections.ObjectModel.ObservableCollection<Common.Core.Model.User> chosen = null;
            OnMain(() =>
            {
                multi = new Common.Core.View.ChooseUsersPage(users, null, "Members");
                multi.OnUsersChoosed += (sender, e) => chosen = e.SelectedItems;
                navigation.PushAsync(multi);
            });
            // Done with nothing selected raises no event, so chosen stays null and the page stays
            // open.
            Phone.Tap(Resources.Done);
            Assert.Null(chosen);
            Assert.Contains("== < Members", Phone.Screen());

            OnMain(() => box(multi).Select(users[0]));
            // A selected user is removed from the users still offered.
            Assert.DoesNotContain(users[0], multi.ViewModel.AvailableUsers);
            Phone.Tap(Resources.Done);
            Assert.Equal(new[] { "Ivan Petrov" }, chosen.Select(u => u.Name));
            Assert.DoesNotContain("== < Members", Phone.Screen());
        }
    }
}
