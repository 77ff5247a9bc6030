/*
 * Drives the Belralio app on the shared phone through taps and typing, and checks both the screen
 * text and the server Store behind it. Private helpers sign in, clear tips and permission prompts,
 * and poll the screen until a text appears or disappears within a timeout, because lists load
 * after the tap returns. Most tests follow the same order: sign in with belralio(), move to a
 * page, act, then poll the Store in a bounded loop before asserting. The "phone" collection keeps
 * these tests from running in parallel on the same phone and Store.
 */
namespace Mobility.Tests
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using Belralio.Resources;
    using Xunit;

    /// <summary>
    /// Belralio's chats, its menu (help, settings, feedback, exit), deep links and push taps, against the stand-in server.
    /// </summary>
    [Collection("phone")]
    public class BelralioChatTests : PhoneTest
    {
        /// <summary>Belralio.App signed in as the user, its first tips and the calendar question answered.</summary>
        void belralio(string login = "ivan", string password = "ivan123")
        {
            // Steps must run in this order: the welcome button opens the login form, both entries
            // are typed before AuthButton submits, and the tips or calendar prompt that follow are
            // cleared so later taps reach the page.
            Start("belralio");
            Phone.Tap("WelcomeSignInBtn");
            Phone.Type("LoginEntry", login);
            Phone.Type("PasswordEntry", password);
            Phone.Tap("AuthButton");
            dismissTips();
        }

        /// <summary>Answers the screens' tips (and the calendar permission) as they come.</summary>
        void dismissTips()
        {
            // Each round answers at most one dialog, and the cap of 20 rounds keeps a dialog that
            // keeps coming back from hanging the test.
            for (var i = 0; i < 20; i++)
            {
                Phone.WaitIdle();
                var dialog = Phone.Dialog;
                if (dialog == null)
                {
                    // A missing dialog is checked a second time 200 ms later, because a tip can
                    // appear just after the phone reports idle; only a second miss ends the loop.
                    Thread.Sleep(200);
                    Phone.WaitIdle();
                    if ((dialog = Phone.Dialog) == null)
                        return;
                }
                // Only permission prompts, answered Allow, and alerts whose buttons end with Done
                // are handled; any other dialog ends the loop and is left for the test to answer.
                if (dialog.StartsWith("permission"))
                    Phone.Answer("Allow");
                else if (dialog.StartsWith("alert") && dialog.EndsWith("[Done]"))
                    Phone.Answer("Done");
                else
                    return;
            }
        }

        /// <summary>The screen once it holds the text (lists load after a short delay).</summary>
        string waitFor(string text, int seconds = 10)
        {
            // Polls every 100 ms and, on timeout, returns the last screen without failing; callers
            // that need a failure use expect. With the default 10 seconds this is roughly 100
            // polls.
            var clock = Stopwatch.StartNew();
            string screen;
            while (!(screen = Phone.Screen()).Contains(text) && clock.Elapsed.TotalSeconds < seconds)
                Thread.Sleep(100);
            return screen;
        }

        /// <summary>Waits for the text on the screen; fails with the screen and the latest log.</summary>
        string expect(string text, int seconds = 10)
        {
            var screen = waitFor(text, seconds);
            // The failure carries the whole screen and at most the last 25 log lines: with 40
            // entries Skip(15) keeps entries 16 to 40, and with fewer than 25 Math.Max keeps the
            // skip at zero.
            if (!screen.Contains(text))
                throw new Xunit.Sdk.XunitException("'" + text + "' is not on the screen:\n" + screen + "\n-- log --\n" + string.Join("\n", Phone.Log.Skip(Math.Max(0, Phone.Log.Count - 25))));
            return screen;
        }

        /// <summary>The screen once the text has gone from it.</summary>
        string waitGone(string text, int seconds = 10)
        {
            // Works like waitFor with the test reversed: it polls while the text is still present
            // and returns the last screen on timeout, so the caller's assertion shows what
            // remained.
            var clock = Stopwatch.StartNew();
            string screen;
            while ((screen = Phone.Screen()).Contains(text) && clock.Elapsed.TotalSeconds < seconds)
                Thread.Sleep(100);
            return screen;
        }

        /// <summary>The number of the action line (e.g. Delete) under the row that holds the text.</summary>
        string actionOf(string rowText, string action)
        {
            // Screen lines read like "[n] kind: text". The first row line holding rowText is
            // found, then the first later line with "action: <name>", and the digits between the
            // leading "[" and "]" are returned, so "[12] action: Delete" gives "12". If no row
            // matches, FindIndex gives -1 and the search starts at the top; if no action line
            // follows, First throws.
            var lines = Phone.Screen().Split('\n');
            var row = Array.FindIndex(lines, l => l.Contains("row:") && l.Contains(rowText));
            var line = lines.Skip(row + 1).First(l => l.Contains("action: " + action)).Trim();
            return line.Substring(1, line.IndexOf(']') - 1);
        }

        /// <summary>The number of the chat's message entry.</summary>
        string entry() => Line("entry:");

        /// <summary>
        /// Waits for a known group chat's row, the sign that the chat list has loaded; tips shown
        /// by the tab are cleared first.
        /// </summary>
        void chats()
        {
            Phone.Tab("Chats");
            dismissTips();
            waitFor("Warehouse team");
        }

        /// <summary>
        /// The phone must be idle before the test types or taps inside the opened chat.
        /// </summary>
        void openChat(string theme)
        {
            chats();
            Phone.Tap(theme);
            dismissTips();
            Phone.WaitIdle();
        }

        /// <summary>
        /// Covers the chat list: the user's chats are listed, a chat the user is added to on the
        /// server appears after a pull, and a confirmed Delete removes the chat from the Store.
        /// </summary>
        [Fact]
        public void B13_Chats_ListsTheChats_AndDeleteRemovesOne()
        {
            belralio();
            chats();
            Assert.Contains("Maria Ivanova", Phone.Screen());
            Assert.Contains("Help Bot", Phone.Screen());
            Assert.DoesNotContain("Lunch?", Phone.Screen());

            // A chat others have added ivan to comes with a pull of the list.
            Store.ChatById("c4").Members.Add("IVAN");
            // The pull starts on a row that is already listed; the new chat's last message showing
            // up proves the list reloaded.
            Phone.Pull(Line("Maria Ivanova"));
            Assert.Contains("Lunch?", waitFor("Lunch?"));

            Phone.Tap(actionOf("Great, see you", "Delete"));
            Phone.Answer(BelralioResources.Yes);

            // The delete request finishes after the confirmation returns, so the Store is polled
            // for up to 50 × 100 ms, about 5 seconds.
            for (var i = 0; i < 50 && Store.ChatById("c1") != null; i++)
                Thread.Sleep(100);
            Assert.Null(Store.ChatById("c1"));
        }

        /// <summary>
        /// Taking the user out of c2's members makes the server refuse the delete; the app must
        /// show the refusal as a notice and keep the row.
        /// </summary>
        [Fact]
        public void B13_DeleteRefusedByTheServer_KeepsTheRowAndSaysWhy()
        {
            belralio();
            chats();
            Store.ChatById("c2").Members.Remove("IVAN");

            Phone.Tap(actionOf("Warehouse team", "Delete"));
            Phone.Answer(BelralioResources.Yes);
            Phone.WaitIdle();

            Assert.Contains(Phone.Notices, n => n.Contains("The chat cannot be deleted"));
            Assert.Contains("Warehouse team", Phone.Screen());
        }

        /// <summary>
        /// Searching channels and tapping a person creates exactly one dialog chat holding both
        /// users and opens it, shown by the send button. Confirming a new group with Done and no
        /// members is refused with a notice and adds no chat.
        /// </summary>
        [Fact]
        public void B14_NewChat_PickingAChannelOpensTheDialog_AGroupWithoutMembersIsRefused()
        {
            belralio();
            chats();
            Phone.Tap(BelralioResources.Search);
            expect(BelralioResources.SearchChannels);
            Phone.Type(BelralioResources.SearchChannels, "Petr");
            Phone.Tap(Line("Petr Sidorov"));
            dismissTips();

            Assert.Single(Store.Chats, c => c.IsDialog && c.Members.Contains("IVAN") && c.Members.Contains("PETR"));
            expect("(send.png)");

            Phone.Back();
            Phone.Tap(BelralioResources.Search);
            Phone.Tap(expect(BelralioResources.Group) == null ? null : BelralioResources.Group);
            // The count is taken before Done, so the equality below proves the refused group added
            // nothing.
            var chatsBefore = Store.Chats.Count;
            Phone.Tap(Common.Core.Properties.Resources.Done);
            Assert.Contains(Phone.Notices, n => n.Contains(BelralioResources.LessThanTwoMembers));
            Assert.Equal(chatsBefore, Store.Chats.Count);
        }

        /// <summary>
        /// Tapping send with an empty entry stores nothing. Typed text is stored for chat c1 under
        /// the user's channel, and a message posted by another account through the HTTP API appears
        /// live in the open chat.
        /// </summary>
        [Fact]
        public void B15_Chat_SendsAMessage_BlankTextIsDropped()
        {
            belralio();
            openChat("Maria Ivanova");
            expect("Great, see you");
            var before = Store.Messages.Count;
            Phone.Tap("(send.png)");
            Phone.WaitIdle();
            Assert.Equal(before, Store.Messages.Count);

            Phone.Type(entry(), "On my way");
            Phone.Tap("(send.png)");

            expect("On my way");
            Assert.Contains(Store.Messages, m => m.ChatId == "c1" && m.Channel == "IVAN" && m.Content == "On my way");

            // Maria answers from her phone: the message appears live in the open chat.
            using (var http = new System.Net.Http.HttpClient())
            {
                // Local helper that posts a JSON body and parses the reply; it blocks on Result,
                // so each call finishes before the next begins.
                System.Text.Json.Nodes.JsonNode post(string path, object body) => System.Text.Json.Nodes.JsonNode.Parse(
                    http.PostAsync(Url + path, System.Net.Http.Json.JsonContent.Create(body)).Result.Content.ReadAsStringAsync().Result);
                // The other account signs in through /Login to get a ticket, and /Execute then
                // adds a message to c1 under that ticket.
                var ticket = (string)post("/Login", new { Login = "maria", Password = "maria123", AppId = "BELRALIO" })["Ticket"];
                post("/Execute", new { Method = "MESSANGER.MESSAGE.SR.ADD", Ticket = ticket, Parameters = new { CHANNEL = "MARIA", CHATID = "c1", CONTENT = "See you at the gate" } });
            }
            expect("See you at the gate");
        }

        /// <summary>
        /// Covers the bot chat: Answer fills the entry with the bot's handle, slash commands get
        /// replies, a reply button asks a quantity that ignores non-numbers, a barcode question
        /// takes a scan, and a sent message can be deleted.
        /// </summary>
        [Fact]
        public void B16_BotDialog_CommandsButtonsAndNumbers()
        {
            belralio();
            openChat("Help Bot");
            expect("Type /help");

            // Answer while nothing is typed yet addresses the bot in the entry.
            Phone.Tap(actionOf("Type /help", BelralioResources.Answer));
            Phone.Answer(BelralioResources.Answer);
            Assert.Contains("entry: @helpbot, ", Phone.Screen());

            Phone.Type(entry(), "/time");
            Phone.Tap("(send.png)");
            expect("It is ");

            Phone.Type(entry(), "/echo two words");
            Phone.Tap("(send.png)");
            expect("You said: two words");

            Phone.Tap("Order boxes");
            expect("How many boxes?");
            // A non-numeric answer to the quantity question is not stored as a message; only the
            // number completes the order.
            Phone.Type(entry(), "many");
            Phone.Tap("(send.png)");
            Phone.WaitIdle();
            Assert.DoesNotContain(Store.Messages, m => m.Content == "many");
            Phone.Type(entry(), "5");
            Phone.Tap("(send.png)");
            expect("The order for 5 boxes is placed.");

            Phone.Tap("Check a barcode");
            expect("Scan the barcode");
            // The scan button opens the scanner; Phone.Scan then supplies the code, which the
            // bot's reply repeats.
            Phone.Tap(BelralioResources.ScanBarcode);
            Phone.Scan("4600001");
            expect("Barcode 4600001 is in stock.");

            // A message just sent (shown from the live push) is deleted.
            Phone.Tap(Line("tap: /echo two words"));
            Phone.Answer(BelralioResources.Delete);
            Phone.WaitIdle();
            // The Store and the screen are both checked; waitGone polls because the row can still
            // be on screen right after the delete.
            Assert.DoesNotContain(Store.Messages, m => m.Content == "/echo two words");
            Assert.DoesNotContain("/echo two words", waitGone("/echo two words"));
        }

        /// <summary>
        /// Edits chat c2's settings: the member picker has exactly one Done button, removing a
        /// member is confirmed, and the theme field is retyped; Done saves both. Reopening the
        /// settings and leaving the chat are then checked.
        /// </summary>
        [Fact]
        public void B17_ChatSettings_ThemeChanged_ThenLeaveTheChat()
        {
            belralio();
            openChat("Warehouse team");
            Phone.Tap(BelralioResources.Settings);
            dismissTips();
            expect(BelralioResources.AddMembers);
            var members = Phone.Tap(BelralioResources.AddMembers);
            // Phone.Tap returns the screen after the tap; exactly one line ending in ": Done"
            // means the picker shows a single confirm button.
            Assert.Single(members.Split('\n'), l => l.EndsWith(": " + BelralioResources.Done));
            Phone.Tap(BelralioResources.Done);
            Phone.Tap(Line("Maria Ivanova"));
            Phone.Answer(BelralioResources.Yes);
            // The theme field is found by its current text, the chat's title, and overwritten.
            Phone.Type(Line("Warehouse team"), "Night shift");
            Phone.Tap(Common.Core.Properties.Resources.Done);
            // The save finishes after Done returns, so the theme is polled for up to about 5
            // seconds.
            for (var i = 0; i < 50 && Store.ChatById("c2").Theme != "Night shift"; i++)
                Thread.Sleep(100);
            Assert.Equal("Night shift", Store.ChatById("c2").Theme);
            Assert.DoesNotContain("MARIA", Store.ChatById("c2").Members);

            // Reopened, the settings no longer list the removed member, and a second Done keeps her out.
            Phone.Tap(BelralioResources.Settings);
            dismissTips();
            Assert.DoesNotContain("Maria Ivanova", expect(BelralioResources.AddMembers));
            Phone.Tap(Common.Core.Properties.Resources.Done);
            Phone.WaitIdle();
            Assert.DoesNotContain("MARIA", Store.ChatById("c2").Members);

            // LeaveChat is tapped on the page, and the confirmation's button of the same name is
            // answered.
            expect(BelralioResources.LeaveChat);
            Phone.Tap(BelralioResources.LeaveChat);
            Phone.Answer(BelralioResources.LeaveChat);
            Phone.WaitIdle();

            Assert.DoesNotContain("IVAN", Store.ChatById("c2").Members);
        }

        /// <summary>
        /// Signs out from the app menu and checks that no server session stays active. It then
        /// signs in again, cancels a subscribe-link prompt that must come only once, and signs out.
        /// A second user then signs in through the app started without a name and signs out from
        /// its Wms account menu.
        /// </summary>
        [Fact]
        public void C14_SignOut_FromTheBelralioMenu_AndFromTheWmsMenu()
        {
            belralio();
            Phone.Menu();
            Phone.Tap(BelralioResources.Exit);
            expect("#LoginEntry");
            Assert.DoesNotContain(Store.Sessions.Values, s => s.Active);

            // Signed in again, the app asks about a link once: the shell signed out of hears no more.
            Phone.Type("LoginEntry", "ivan");
            Phone.Type("PasswordEntry", "ivan123");
            Phone.Tap("AuthButton");
            dismissTips();
            Phone.OpenLink("mobilityapp://subscribechannelnf?code=PETR");
            Phone.WaitIdle();
            Phone.Answer("Cancel");
            // No dialog after Cancel shows that the link raised one prompt only.
            Assert.Null(Phone.Dialog);
            Phone.Menu();
            Phone.Tap(BelralioResources.Exit);

            Start();
            Phone.Type("LoginEntry", "maria");
            Phone.Type("PasswordEntry", "maria123");
            Phone.Tap("AuthButton");
            Phone.Menu();
            // The Wms menu ignores taps in its first half second.
            System.Threading.Thread.Sleep(600);
            Phone.Tap(Wms.Resources.WmsResources.AccountExit);
            expect("#LoginEntry");
            Assert.DoesNotContain(Store.Sessions.Values, s => s.Active);
        }

        /// <summary>
        /// A channel link opens the channel's page. A subscribe link asks for confirmation and,
        /// once answered, stores a follow with notifications on; the same link a second time shows
        /// the already-subscribed notice.
        /// </summary>
        [Fact]
        public void C18_B26_DeepLinks_OpenAChannelAndSubscribeToIt_TwiceIsAlreadySubscribed()
        {
            belralio();
            Phone.OpenLink("mobilityapp://channel?code=MARIA");
            dismissTips();
            expect("Shift manager");
            Phone.Back();

            Phone.OpenLink("mobilityapp://subscribechannelnf?code=PETR");
            Phone.WaitIdle();
            // ?? "" keeps the following Contains and Substring calls off null when no dialog
            // opened.
            var dialog = Phone.Dialog ?? "";
            Assert.Contains("Petr Sidorov", dialog);
            // Answers the first button, whose label lies between the first "[" and the first "]",
            // without needing its localized wording; for "... [A] [B]" the answer is "A".
            Phone.Answer(dialog.Substring(dialog.IndexOf('[') + 1, dialog.IndexOf(']') - dialog.IndexOf('[') - 1));
            for (var i = 0; i < 50 && !Store.Follows.Any(f => f.Follower == "IVAN" && f.Following == "PETR" && f.Notify); i++)
                Thread.Sleep(100);
            Assert.Contains(Store.Follows, f => f.Follower == "IVAN" && f.Following == "PETR" && f.Notify);

            Phone.OpenLink("mobilityapp://subscribechannelnf?code=PETR");
            Phone.WaitIdle();
            Assert.Contains(Phone.Notices, n => n.Contains(string.Format(BelralioResources.AlreadySubscribed, "PETR")) && n.Contains("PETR"));
        }

        /// <summary>
        /// A MessageIncome push whose inner payload names chat c1 shows a notification, and tapping
        /// it opens that chat; an OpenUrl push carrying a channel link opens the channel page when
        /// tapped.
        /// </summary>
        [Fact]
        public void C17_B27_PushNotification_TapOpensTheChat()
        {
            belralio();
            Phone.Push("{\"Message\": \"Are you there?\", \"Payload\": {\"Action\": \"MessageIncome\", \"Id\": 7, \"Message\": \"Are you there?\", " +
                       "\"Payload\": {\"CHATID\": \"c1\", \"MESSAGEID\": \"m99\", \"CHANNELCODE\": \"MARIA\"}}}");
            Assert.Contains(Phone.Notices, n => n.StartsWith("notification:") && n.Contains("Are you there?"));

            Phone.TapNotification("Are you there?");
            dismissTips();

            expect("Great, see you");

            Phone.Push("{\"Message\": \"Maria's channel\", \"Payload\": {\"Action\": \"OpenUrl\", \"Id\": 8, \"Payload\": {\"URI\": \"mobilityapp://channel?code=MARIA\"}}}");
            Phone.TapNotification("Maria's channel");
            dismissTips();
            expect("Shift manager");
        }

        /// <summary>
        /// Goes through the menu's Help, Settings and Feedback pages: picking a language asks for a
        /// reload, the study-mode and notification switches are toggled, and a feedback error
        /// report is stored with its text and type; after a restart no tips and no notification
        /// appear.
        /// </summary>
        [Fact]
        public void B28_B29_B30_Menu_HelpSettingsAndFeedback()
        {
            belralio();
            Phone.Menu();
            Phone.Tap(BelralioResources.Help);
            expect("== < " + BelralioResources.Help);
            Phone.Back();

            Phone.Menu();
            Phone.Tap(BelralioResources.Settings);
            expect(BelralioResources.Language);
            Phone.Pick(Line("picker:"), "English");
            Assert.Contains(Phone.Notices, n => n.Contains(BelralioResources.NeedReloadApp));
            Phone.Tap(BelralioResources.StudyMode);
            Phone.Tap(BelralioResources.Notifications);
            Phone.Back();

            Phone.Menu();
            Phone.Tap(BelralioResources.Feedback);
            expect("Error report");
            Phone.Pick(Line("picker:"), "Error report");
            Phone.Type(Line("editor:"), "The scanner beeps twice");
            Phone.Tap(BelralioResources.Send);
            Phone.WaitIdle();

            var appeal = Assert.Single(Store.Appeals);
            Assert.Equal("The scanner beeps twice", (string)appeal["MESSAGE"]);
            // Picking "Error report" is stored as APPEALTYPE 2.
            Assert.Equal(2, (int)appeal["APPEALTYPE"]);

            // Study mode and notifications are off, also after a restart: a page not seen yet shows no tips, a push
            // posts no notification.
            Start("belralio");
            Phone.WaitIdle();
            Phone.Tab(BelralioResources.Lists);
            Phone.WaitIdle();
            Assert.Null(Phone.Dialog);
            Phone.Push("{\"Message\": \"Are you there?\", \"Payload\": {\"Action\": \"MessageIncome\", \"Id\": 7, \"Payload\": {\"CHATID\": \"c1\"}}}");
            Assert.DoesNotContain(Phone.Notices, n => n.StartsWith("notification:"));
        }

        /// <summary>
        /// An OpenBrowserUri message with an empty address opens no web page, and an OpenUrl push
        /// with a server address opens the browser page. With every session marked inactive, a pull
        /// opens the connection-error page; once sessions are active again, Done closes the stacked
        /// error pages.
        /// </summary>
        [Fact]
        public void B31_WebAndErrorPages_OpenFromTheirMessages()
        {
            belralio();
            // OnMain wraps MessagingCenter.Send so the message is sent on the main thread.
            void send(string message, string text) =>
                OnMain(() => Xamarin.Forms.MessagingCenter.Send(Common.Core.ApplicationBase.Current, message, text));

            send(Common.Core.Tools.Messages.OpenBrowserUri, "");
            Assert.DoesNotContain("web:", Phone.Screen());
            // A pushed web address opens in the browser page when its notification is tapped.
            Phone.Push("{\"Message\": \"The rules\", \"Payload\": {\"Action\": \"OpenUrl\", \"Id\": 9, \"Payload\": {\"URI\": \"" + Url + "/Files/rules.txt\"}}}");
            Phone.TapNotification("The rules");
            expect("web: " + Url + "/Files/rules.txt");
            Phone.Back();

            // A request the server refuses (the session has ended) opens the error page.
            foreach (var session in Store.Sessions.Values)
                session.Active = false;
            Phone.Pull(Line("Receiving dock 2 is closed"));
            expect(Common.Core.Properties.Resources.ConnectionErrorLongText);

            // Each failed request opened its page; once the server answers again, Done closes them.
            foreach (var session in Store.Sessions.Values)
                session.Active = true;
            // Several requests may fail and each opens its own page, so Done is tapped up to five
            // times, stopping once the error text is gone.
            for (int i = 0; i < 5 && Phone.Screen().Contains(Common.Core.Properties.Resources.ConnectionErrorLongText); i++)
                Phone.Tap(Line("button: " + Common.Core.Properties.Resources.Done));
            Assert.Contains("Receiving dock 2 is closed", Phone.Screen());
        }

        /// <summary>
        /// Active reminders are written to the calendar as events on sign-in; after one is set
        /// inactive and the app restarts, its event is removed and the calendar permission is not
        /// asked again.
        /// </summary>
        [Fact]
        public void B32_Reminders_GoIntoTheCalendarOnce_DisabledOnesLeaveIt()
        {
            // Names are sorted so the comparisons do not depend on the order in which events were
            // added.
            string[] events() => Stubs.DeviceSeam.CalendarEvents.Select(e => e.Name).OrderBy(n => n).ToArray();
            belralio();
            Assert.Equal(new[] { "Inventory day", "Safety briefing" }, events());

            // The next start of the app syncs again.
            Store.Reminders.Single(r => r.Name == "Safety briefing").Active = false;
            Start("belralio");
            dismissTips();
            Assert.Equal(new[] { "Inventory day" }, events());
            Assert.DoesNotContain(Phone.Log, l => l.StartsWith("dialog: permission"));
        }
    }
}
