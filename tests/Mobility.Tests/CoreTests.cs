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
            Directory.CreateDirectory(Path.Combine(DataFolder, "keys"));
            File.WriteAllText(Path.Combine(DataFolder, "keys", "ivan-key"), "key");
            openSecureConnection();
            Phone.Type("SecureTitle", "Secure");
            Phone.Pick("KccPicker", "0");
            Phone.Pick("KeyPicker", "ivan-key");
            Phone.Tap("SignatureSignIn");
            Assert.Contains(Phone.Notices, n => n.Contains(Resources.SecureGateway + " " + Resources.NotSpecifiedLower));

            var port = new System.Uri(Url).Port.ToString();
            Phone.Type("SecureGateway", "127.0.0.1");
            Phone.Type("SecurePort", port);
            Phone.Type("SecureUrl", Url);
            var screen = Phone.Tap("SignatureSignIn");

            Assert.Contains(Phone.Notices, n => n.Contains(Resources.SuccessfullyConnected));
            Assert.Contains("(user_security.png) | Secure", screen);
            Assert.StartsWith("http://localhost:", Common.Core.Helpers.Settings.Url);
            Assert.NotEqual(port, new System.Uri(Common.Core.Helpers.Settings.Url).Port.ToString());

            Phone.Back();
            Phone.Type("LoginEntry", "petr");
            Phone.Type("PasswordEntry", "petr123");
            Phone.Tap("AuthButton");
            Assert.Contains(Store.Sessions.Values, s => s.Active && s.UserId == "3");
        }

        [Fact]
        public void C24_NetworkErrorPage_ShowsWhileTheNetworkIsOff()
        {
            Start("belralio");
            var screen = Phone.Network(false);
            Assert.Contains(Resources.ConnectionErrorLongText, screen);

            screen = Phone.Network(true);
            Assert.DoesNotContain(Resources.ConnectionErrorLongText, screen);
            Assert.Contains("#WelcomeSignInBtn", screen);
        }
    }
}
