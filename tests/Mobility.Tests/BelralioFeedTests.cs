/*
 * Tests the Belralio feed side through helpers of the BelralioTest base such as belralio, tap,
 * inside and settle, whose returned screen text the tests assert on. Each test signs in, drives
 * the phone and checks the screen and the server Store: the welcome page and tabs, channel
 * switching, feed paging and refresh, post actions, comments, search and page tracking.
 */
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
    public class BelralioFeedTests : BelralioTest
    {
        public BelralioFeedTests(ITestOutputHelper output) : base(output)
        {
        }

        /// <summary>
        /// Checks the welcome page before sign-in, then the tab bar with Feed selected in brackets,
        /// and that the menu lists the user's channels.
        /// </summary>
        [Fact]
        public void B1_C2_BelralioStart_WelcomeSignInAndTheTabs()
        {
            var welcome = Start("belralio");
            Assert.Contains("#WelcomeSignInBtn", welcome);
            Assert.Contains(BelralioResources.BelralioDescription, welcome);
            Assert.Contains(BelralioResources.EnterCaps, welcome);
            var screen = belralio();
            Assert.Contains("tabs: [" + BelralioResources.Feed + "] | " + BelralioResources.Lists + " | " + BelralioResources.Chats + " | " + BelralioResources.Profile, screen);
            Assert.Contains("Welcome to the new season!", screen);
            Phone.Menu();
            Assert.Contains("Ivan's Shop", Phone.Screen());
        }

        /// <summary>
        /// A user with no channels gets the NoChannelsForUser page instead of any tabs.
        /// </summary>
        [Fact]
        public void B1_UserWithoutChannels_GetsTheErrorPage()
        {
            var screen = belralio("guest");
            Assert.Contains(BelralioResources.NoChannelsForUser, screen);
            Assert.DoesNotContain("tabs:", screen);
        }

        /// <summary>
        /// Each icon in the Wms menu header opens one Belralio page: the feed, the chats or the
        /// profile.
        /// </summary>
        [Fact]
        public void B2_Mobility_WmsMenuHeaderOpensFeedChatsAndProfile()
        {
            SignInToMobility();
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

        /// <summary>
        /// Picking another channel in the menu closes it, stores that channel's code in Settings
        /// and rebuilds the tabs with its content; picking the current channel again only closes
        /// the menu.
        /// </summary>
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
            // Scrolling to the last loaded post loads the next, older page.
            screen = scroll(Line("New scanners arrived"));
            Assert.Contains("The office is closed on holidays", screen);

            // A post added to the Store appears only after a pull on the top post.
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

        /// <summary>
        /// The post's Favorites action stores a favourite for the user and hub h1, the author link
        /// opens the channel page, and Comments opens the hub page.
        /// </summary>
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
            var opened = tap(inside("Welcome to the new season!", "Comments"));
            // Each comment is listed once: the first load and the comments' first read do not both fill the list.
            Assert.Single(Regex.Matches(opened, "row: .*Great news!"));
            Assert.Single(Regex.Matches(opened, "row: .*Agree"));
            var before = Store.Messages.Count;
            // A comment made only of spaces is not sent.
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
            // The search box's number is read from its "[n] search:" line, so typing and Enter go
            // to it.
            var search = Regex.Match(screen, @"\[(\d+)\] search:").Groups[1].Value;
            Phone.Type(search, "forklifts");
            Phone.Enter(search);
            screen = settle();
            Assert.Contains("New safety rules for forklifts", screen);
            Assert.DoesNotContain("Welcome to the new season!", screen);

            // A hashtag's suggestion shows the number of its posts.
            Phone.Type(search, "#saf");
            screen = settle();
            // HubsQtMask formatted with 2 gives the count text; the regex also checks that the
            // number 2 appears in the #safety row.
            Assert.Contains("row: #safety | " + string.Format(BelralioResources.HubsQtMask, 2), screen);
            Assert.Matches(@"row: #safety \| .*2", screen);

            Phone.Type(search, "zzzz");
            Phone.Enter(search);
            screen = settle();
            // NoSearchResult is formatted with the query, so the message names the search that
            // found nothing.
            Assert.Contains(string.Format(BelralioResources.NoSearchResult, "zzzz"), screen);
        }

        /// <summary>
        /// Opening a post's comments reports HubFeedPage with channel and app id, and HubPage with
        /// the hub id in its extended data.
        /// </summary>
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
