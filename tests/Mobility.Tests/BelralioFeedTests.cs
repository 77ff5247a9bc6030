namespace Mobility.Tests
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Xunit;
    using Xunit.Abstractions;
    using BelralioResources = Belralio.Resources.BelralioResources;

    /// <summary>
    /// Belralio's start, feed, posts, lists, profile, channels and search, against the stand-in server.
    /// </summary>
    [Collection("phone")]
    public class BelralioFeedTests : PhoneTest
    {
        readonly ITestOutputHelper output;

        public BelralioFeedTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        /// <summary>
        /// The app of an earlier test in this process stays alive through its message subscriptions (its shell would
        /// still switch the channel); a phone runs one app, so they are dropped before this one starts.
        /// </summary>
        /// <summary>Belralio started and signed in (on the first launch through the welcome screen), then the tabs.</summary>
        string belralio(string login = "ivan")
        {
            if (Start("belralio").Contains("#WelcomeSignInBtn"))
                Phone.Tap("WelcomeSignInBtn");
            Phone.Type("LoginEntry", login);
            Phone.Type("PasswordEntry", login + "123");
            Phone.Tap("AuthButton");
            return settle();
        }

        /// <summary>
        /// Lets the pages' delayed loads run (the feed waits half a second before it loads) and closes the tips and the
        /// calendar permission, as a person does on first use.
        /// </summary>
        string settle()
        {
            string screen = null, last = null;
            for (var round = 0; round < 10 && (round < 3 || screen != last); round++)
            {
                last = screen;
                Thread.Sleep(600);
                screen = Phone.Screen();
                for (var i = 0; i < 10 && Phone.Dialog is string dialog && Regex.IsMatch(dialog, @"\[Done\]$|^permission:"); i++)
                    screen = Phone.Answer(dialog.StartsWith("permission:") ? "Allow" : "Done");
            }
            output.WriteLine(screen);
            return screen;
        }

        string tap(string target)
        {
            Phone.Tap(target);
            return settle();
        }

        [Fact]
        public void B1_BelralioStart_WelcomeSignInAndTheTabs()
        {
            Assert.Contains("#WelcomeSignInBtn", Start("belralio"));
            var screen = belralio();
            Assert.Contains("tabs: [" + BelralioResources.Feed + "] | " + BelralioResources.Lists + " | " + BelralioResources.Chats + " | " + BelralioResources.Profile, screen);
            Assert.Contains("Welcome to the new season!", screen);
            Phone.Menu();
            Assert.Contains("Ivan's Shop", Phone.Screen());
        }

        [Fact]
        public void B1_UserWithoutChannels_GetsTheErrorPage()
        {
            var screen = belralio("guest");
            Assert.Contains(BelralioResources.NoChannelsForUser, screen);
            Assert.DoesNotContain("tabs:", screen);
        }

        [Fact]
        public void B2_Mobility_WmsMenuHeaderOpensFeedChatsAndProfile()
        {
            Start();
            Phone.Type("LoginEntry", "ivan");
            Phone.Type("PasswordEntry", "ivan123");
            Phone.Tap("AuthButton");
            settle();

            Phone.Menu();
            var screen = tap("(feed_menu.png)");
            Assert.Contains("Welcome to the new season!", screen);
            Phone.Menu();
            screen = tap("(chat.png)");
            Assert.Contains("Help Bot", screen);
            Phone.Menu();
            screen = tap("(profile_menu.png)");
            Assert.Contains("@ivan", screen);
            Assert.Contains("First day at the warehouse", screen);
        }

        [Fact]
        public void B3_SwitchChannel_RebuildsTheTabsForTheOtherChannel_SameChannelOnlyClosesTheMenu()
        {
            belralio();
            Phone.Menu();
            var screen = tap("Ivan's Shop");
            Assert.DoesNotContain("menu: open", screen);
            Assert.Equal("SHOP", Belralio.Settings.CurrentChannelCode);
            Assert.Contains("Ivan's shop opens soon", screen);
            Assert.DoesNotContain("Maria Ivanova", screen);

            Phone.Menu();
            screen = tap("Ivan's Shop");
            Assert.DoesNotContain("menu: open", screen);
            Assert.Equal("SHOP", Belralio.Settings.CurrentChannelCode);
        }

        [Fact]
        public void B4_Feed_ShowsPostsPagesOlderAndPullsNewer()
        {
            var screen = belralio();
            Assert.Contains("Welcome to the new season!", screen);
            Assert.DoesNotContain("Old warehouse rules", screen);

            Thread.Sleep(3000);
            screen = scroll(Line("New scanners arrived"));
            Assert.Contains("The office is closed on holidays", screen);

            Store.Posts.Add(new Server.Post { Id = "fresh", Channel = "NEWS", Content = "Fresh news just in", Time = DateTime.Now });
            Thread.Sleep(5000);
            Phone.Pull(Line("Welcome to the new season!"));
            screen = settle();
            Assert.Contains("Fresh news just in", screen);
        }

        string scroll(string target)
        {
            Phone.Scroll(target);
            return settle();
        }

        /// <summary>The number of the first line after the row holding rowText that shows item: a button or tap area on that card.</summary>
        string inside(string rowText, string item)
        {
            var lines = Phone.Screen().Split('\n').Where(l => l.TrimStart().StartsWith("[")).Select(l => l.Trim()).ToList();
            var row = lines.FindIndex(l => l.Contains(rowText));
            var line = lines.Skip(row + 1).First(l => l.Substring(l.IndexOf(": ") + 2) == item);
            return line.Substring(1, line.IndexOf(']') - 1);
        }

        [Fact]
        public void B5_PostActions_FavouriteAuthorOpen()
        {
            belralio();
            tap(inside("Welcome to the new season!", "Favorites"));
            Assert.Contains(Store.Favorites, f => f.Channel == "IVAN" && f.HubId == "h1");

            var screen = tap(inside("Welcome to the new season!", "Company News"));
            Assert.Contains("@news", screen);
            Assert.Contains("News of the company", screen);

            Phone.Back();
            screen = tap(inside("Welcome to the new season!", "Comments"));
            Assert.Contains("== < Hub ==", screen);
            Assert.Contains("Great news!", screen);
        }

        [Fact]
        public void B6_PostComments_SendsAComment_BlankOneIsIgnored()
        {
            belralio();
            tap(inside("Welcome to the new season!", "Comments"));
            var before = Store.Messages.Count;
            Phone.Type(BelralioResources.YourComment, "   ");
            tap("(send.png)");
            Assert.Equal(before, Store.Messages.Count);

            Phone.Type(BelralioResources.YourComment, "See you there");
            var screen = tap("(send.png)");
            Assert.Contains(Store.Messages, m => m.ChatId == "h1" && m.Channel == "IVAN" && m.Content == "See you there");
            Assert.Contains("See you there", screen);
        }
    
        [Fact]
        public void B25_Search_FindsPosts_NoResultNamesTheSearch()
        {
            belralio();
            tap(BelralioResources.Search);
            Phone.Tab("Hubs");
            var screen = settle();
            var search = Regex.Match(screen, @"\[(\d+)\] search:").Groups[1].Value;
            Phone.Type(search, "forklifts");
            Phone.Enter(search);
            screen = settle();
            Assert.Contains("New safety rules for forklifts", screen);
            Assert.DoesNotContain("Welcome to the new season!", screen);

            Phone.Type(search, "zzzz");
            Phone.Enter(search);
            screen = settle();
            Assert.Contains(string.Format(BelralioResources.NoSearchResult, "zzzz"), screen);
        }

        [Fact]
        public void B33_PageTracking_ReportsTheShownPages()
        {
            belralio();
            tap(inside("Welcome to the new season!", "Comments"));
            Assert.Contains(Store.TrackedPages, p => (string)p["PAGE"] == "HubFeedPage" && (string)p["CHANNEL"] == "IVAN" && (string)p["APPID"] == "BELRALIO");
            Assert.Contains(Store.TrackedPages, p => (string)p["PAGE"] == "HubPage" && (string)p["EXTENDEDDATA"]["hubid"] == "h1");
        }
    }
}
