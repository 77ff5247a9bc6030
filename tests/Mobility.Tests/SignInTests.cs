/*
 * Exercises Mobility's startup and every sign-in route: password, stored session, SMS code, OAuth,
 * QR code, signature key, password recovery, server URLs, password change and the live push. Each
 * test starts the app, acts through Phone, and checks the result in three places. These are
 * Store's sessions, users and outbox, the app's Settings, and the screen text. The signIn and
 * signedIn helpers are shared, and signedIn counts only active sessions.
 */
namespace Mobility.Tests
{
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Common.Core;
    using Common.Core.Interfaces;
    using Common.Core.WebService;
    using Xamarin.Forms;
    using Xunit;

    /// <summary>
    /// Mobility's start and the sign-in jobs, against the stand-in server.
    /// </summary>
    [Collection("phone")]
    public class SignInTests : PhoneTest
    {
        /// <summary>
        /// Fills both fields and taps the button, returning the screen after the tap.
        /// </summary>
        string signIn(string login, string password)
        {
            Phone.Type("LoginEntry", login);
            Phone.Type("PasswordEntry", password);
            return Phone.Tap("AuthButton");
        }

        /// <summary>
        /// True when any active session belongs to the user with that login; First throws if a
        /// session names a user id missing from Store.Users.
        /// </summary>
        bool signedIn(string login) =>
            Store.Sessions.Values.Any(s => s.Active && Store.Users.First(u => u.Id == s.UserId).Login == login);

        [Fact]
        public void C1_MobilityStart_WithoutSessionShowsSignIn_AndWithOneTheMainPage()
        {
            var screen = Start();
            Assert.Contains("#LoginEntry", screen);

            signIn("ivan", "ivan123");
            // Starting again with the session from the sign-in above opens the main page directly.
            screen = Start();
            Assert.DoesNotContain("#LoginEntry", screen);
        }

        [Fact]
        public void C3_C4_PasswordSignIn_ReachesTheMainPageAndConnectsTheLivePush()
        {
            Start();
            var screen = signIn("ivan", "ivan123");

            Assert.DoesNotContain("#LoginEntry", screen);
            Assert.True(signedIn("ivan"));
            // User 1 is ivan, and a push connection for the BELRALIO app shows the live push
            // connected after sign-in.
            Assert.Contains(Store.SignalR.Connections.Values, c => c.AppId == "BELRALIO" && c.UserId == "1");
        }

        [Fact]
        public void C3_SignIn_WrongPasswordShowsTheServersReason_EmptyFieldTheAppsMessage()
        {
            Start();
            signIn("ivan", "wrong");
            Assert.Contains(Phone.Notices, n => n.Contains("Wrong login or password"));
            Assert.False(signedIn("ivan"));

            // An empty login is refused by the app with its own resource message, before the
            // server is asked.
            signIn("", "ivan123");
            Assert.Contains(Phone.Notices, n => n.Contains(Common.Core.Properties.Resources.EnterLoginAndPassword));
        }

        [Fact]
        public void C5_StoredSession_SignsInSilently_AndADeadTicketFallsBackToTheRememberedAccount()
        {
            Start();
            // The switch is flipped before signing in so the account is remembered, which the
            // fallback below relies on.
            Phone.Tap(Line("switch:"));
            signIn("maria", "maria123");
            // Deactivating every session makes the stored ticket dead, so the next start must sign
            // in again with the remembered account.
            foreach (var session in Store.Sessions.Values)
                session.Active = false;

            var screen = Start();

            Assert.DoesNotContain("#LoginEntry", screen);
            Assert.True(signedIn("maria"));
        }

        [Fact]
        public void C6_SmsCode_SignsIn()
        {
            Start();
            Phone.Tap("(phone.png)");
            Phone.Type("AltLoginId", "+7 (900) 111-22-33");
            Phone.Tap("AltLoginSend");
            // The code is the first six digits in the last message the server sent out.
            var code = Regex.Match(Store.Outbox.Last(), @"\d{6}").Value;
            Phone.Type("AltLoginPassword", code);
            var screen = Phone.Tap("AltLoginSignIn");

            Assert.True(signedIn("ivan"));
            Assert.DoesNotContain("#AltLoginId", screen);
        }

        [Fact]
        public void C6_SmsCode_EmptyPhoneIsRefused()
        {
            Start();
            Phone.Tap("(phone.png)");
            Phone.Tap("AltLoginSend");
            Assert.Contains(Phone.Notices, n => n.Contains(Common.Core.Properties.Resources.EnterYourPhone));
            // An empty phone sends no message at all.
            Assert.Empty(Store.Outbox);
        }

        [Fact]
        public void C7_OAuth_ProviderLoginSignsIn_AndAProviderErrorShowsAToast()
        {
            Start();
            Phone.Tap("(facebook.png)");
            // An empty answer to the provider prompt makes the provider fail, which shows as a
            // toast containing Error =.
            Phone.Answer("");
            Assert.Contains(Phone.Notices, n => n.Contains("Error ="));

            Phone.Tap("(google.png)");
            // The provider answers with the address linked to ivan, which signs ivan in.
            Phone.Answer("ivan.petrov@gmail.com");
            Assert.True(signedIn("ivan"));
        }

        [Fact]
        public void C8_QrCode_SignsIn()
        {
            Start();
            Phone.Tap("(qr_code.png)");
            Phone.Scan("LOGIN-QR-MARIA");
            Assert.True(signedIn("maria"));
        }

        [Fact]
        public void C9_Signature_SignsInWithTheKeyAndItsPassword_NoKeyIsNotSpecified()
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, "keys"));
            File.WriteAllText(Path.Combine(DataFolder, "keys", "ivan-key"), "key");
            Start();
            Phone.Tap("(certificate.png)");
            Phone.Pick("KccPicker", "0");
            Phone.Tap("SignatureSignIn");
            Assert.Contains(Phone.Notices, n => n.Contains(Common.Core.Properties.Resources.Key + " " + Common.Core.Properties.Resources.NotSpecifiedLower));

            Phone.Pick("KeyPicker", "ivan-key");
            Phone.Type("KeyPassword", "key123");
            Phone.Tap("SignatureSignIn");
            Assert.True(signedIn("ivan"));
        }

        [Fact]
        public void C10_ForgotPassword_OpensTheRecoveryWidget()
        {
            Start();
            Phone.Tap(Common.Core.Properties.Resources.ForgotPasswordQuestion);
            // The recovery widget is checked through the log of opened addresses rather than the
            // screen.
            Assert.Contains(Phone.Log, l => l.Contains("Widget/LOGIN_REQUESTRECOVERPASSWORD"));
        }

        [Fact]
        public void C11_ServerUrls_AddEditDeleteAndTheNetworkCheckSwitch()
        {
            // With presetUrl false the app starts with no server address, so the list is built
            // from nothing.
            Start(presetUrl: false);
            Phone.Tap("UrlSettingsBtn");
            Phone.Tap(Common.Core.Properties.Resources.AddConnection);
            var screen = Phone.Answer(Url);
            Assert.Contains("row: 127.0.0.1", screen);
            Assert.Equal(Url, Common.Core.Helpers.Settings.Url);

            Phone.Tap(Line("row: 127.0.0.1"));
            // Editing the row replaces the address in place: there is still one entry, now Url
            // plus 2, and it becomes the current address.
            screen = Phone.Answer(Url + "2");
            Assert.Contains(Url + "2", screen);
            Assert.Equal(Url + "2", Common.Core.Helpers.Settings.Url);
            Assert.Single(Common.Core.Helpers.Settings.Urls);

            var check = Common.Core.Helpers.Settings.CheckNetworkStatus;
            Phone.Tap(Line("switch:"));
            // The switch flips CheckNetworkStatus, whatever its value was before.
            Assert.Equal(!check, Common.Core.Helpers.Settings.CheckNetworkStatus);

            screen = Phone.Tap(Line("action: Delete"));
            Assert.DoesNotContain("row: 127.0.0.1", screen);
            Assert.Empty(Common.Core.Helpers.Settings.Urls);
            // Deleting the only address leaves the current address empty.
            Assert.Equal("", Common.Core.Helpers.Settings.Url);
        }

        [Fact]
        public void C13_ChangePassword_NewPasswordSignsIn_EmptyOneSendsNothing()
        {
            Start();
            signIn("petr", "petr123");
            // An empty old password sends nothing and returns null.
            Assert.Null(Common.Core.Helpers.AsyncHelpers.RunSync(() => ChangePasswordHelper.ChangePasssword("", "x", false)));

            var result = Common.Core.Helpers.AsyncHelpers.RunSync(() => ChangePasswordHelper.ChangePasssword("petr123", "petr456", true));

            Assert.True(result.Success);
            Assert.Equal("petr456", Store.Users.First(u => u.Login == "petr").Password);
            // The new password is stored both on the server and in the account kept for this
            // server address.
            Assert.Equal("petr456", Common.Core.Helpers.Settings.Utility.FindAccountForService(Url).Password);
        }

        [Fact]
        public void C16_LivePush_ReachesTheApp_AlsoAfterSigningOutAndIn()
        {
            Start();
            signIn("ivan", "ivan123");
            var received = new System.Collections.Generic.List<NotificationPayload>();
            // Payloads the app raises through MessagingCenter are collected for the checks.
            MessagingCenter.Subscribe<ApplicationBase, NotificationPayload>(this, ApplicationBase.IncomingPayloadReceived, (app, payload) => received.Add(payload));
            void push(string text)
            {
                received.Clear();
                Store.Push(new[] { "1" }, "HubIncome", text, new System.Collections.Generic.Dictionary<string, object> { ["HUBID"] = "h1" });
                // Waits up to 30 rounds of 100 ms for a payload, stopping at the first one.
                for (var i = 0; i < 30 && received.Count == 0; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    Phone.WaitIdle();
                }
            }

            push("hello");
            Assert.Equal("hello", Assert.Single(received).Message);
            Assert.Equal("h1", received[0].Payload["HUBID"]);

            Phone.Menu();
            // Waits past the half second in which the menu ignores taps, as open does in
            // WmsDocumentTests.
            System.Threading.Thread.Sleep(600);
            Phone.Tap(Wms.Resources.WmsResources.AccountExit);
            signIn("ivan", "ivan123");
            push("again");
            // The handler is removed before the last assertion, so a failing check cannot leave it
            // registered.
            MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, ApplicationBase.IncomingPayloadReceived);
            // Exactly one payload after signing in again shows the push is reconnected and
            // delivered once, with no duplicate.
            Assert.Equal("again", Assert.Single(received).Message);
        }
    }
}
