/*
 * Walks Belralio's profile area: the profile card and its counters, the avatar upload, favourites
 * with paging, notifications, another channel's page, follower lists and channel types. Each test
 * signs in with belralio(), navigates, and reads back both the returned screen text and the Store.
 * Follow records and channel icons are looked up in Store right after the tap that should change
 * them. The helpers tab, avatar and follow keep navigation and lookups short.
 */
namespace Mobility.Tests
{
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Xunit;
    using Xunit.Abstractions;
    using BelralioResources = Belralio.Resources.BelralioResources;

    /// <summary>
    /// Belralio's profile, avatar, favourites, notifications, channel page, followers and channel types, against the
    /// stand-in server.
    /// </summary>
    [Collection("phone")]
    public class BelralioProfileTests : BelralioTest
    {
        public BelralioProfileTests(ITestOutputHelper output) : base(output)
        {
        }

        /// <summary>
        /// Switches to the titled tab and returns the screen once it has settled.
        /// </summary>
        string tab(string title)
        {
            Phone.Tab(title);
            return settle();
        }

        [Fact]
        public void B18_Profile_ShowsTheCardCountersOwnPostsAndOpensTheWorkplace()
        {
            belralio();
            var screen = tab(BelralioResources.Profile);
            Assert.Contains("@ivan", screen);
            Assert.Contains(BelralioResources.FollowersCaps, screen);
            Assert.Contains(BelralioResources.FavoritesCaps, screen);
            Assert.Contains("First day at the warehouse", screen);
            // A feed post of another channel is absent, because the profile lists only the own
            // channel's posts.
            Assert.DoesNotContain("Welcome to the new season!", screen);

            screen = tap(BelralioResources.MyWorkplace);
            // The workplace button opens the storekeeper widget, whose address shows on the
            // screen.
            Assert.Contains("/Widget/WORKPLACE_STOREKEEPER", screen);
        }

        /// <summary>The avatar as it shows on the screen: its image address.</summary>
        string avatar(string icon) => "(" + Url + "/Files/" + icon + ")";

        [Fact]
        public void B19_Avatar_PickedPhotoBecomesTheChannelsIcon()
        {
            belralio();
            tab(BelralioResources.Profile);
            var photo = System.IO.Path.Combine(DataFolder, "me.png");
            // The bytes written here are the file the picker hands back; the same array is
            // compared with the file the server stored.
            System.IO.File.WriteAllBytes(photo, new byte[] { 137, 80, 78, 71, 1, 2, 3 });

            // The avatar is found by its image address, which is still ivan.png before the change.
            Phone.Tap(avatar("ivan.png"));
            Phone.Answer(BelralioResources.PickPhoto);
            Phone.Answer(photo);
            var screen = settle();
            // The upload gets a new file name on the server, and that name becomes the channel's
            // icon; the screen must then show the avatar at the new address.
            var icon = Store.Channels.Single(c => c.Code == "IVAN").Icon;
            Assert.NotEqual("ivan.png", icon);
            Assert.Equal(new byte[] { 137, 80, 78, 71, 1, 2, 3 }, Store.Files[icon].Data);
            Assert.Contains(Phone.Notices, n => n.Contains(BelralioResources.ProfilePhotoSuccessfullyUpdated));
            Assert.Contains(avatar(icon), screen);
        }

        [Fact]
        public void B20_Favourites_ProfileOpensTheFavouritePosts()
        {
            belralio();
            // Nine stars in this session beside the two favourites of the seed: a first page of ten and one more.
            foreach (var post in new[] { "Welcome to the new season", "Big #sale", "First day at the warehouse", "Receiving dock 2", "Quarterly results are out #news", "The coffee machine", "Team building", "New scanners" })
                Phone.Tap(inside(post, BelralioResources.Favorites));
            // The ninth post is below the first screen, so the list is scrolled past New scanners
            // before its star is tapped.
            Phone.Scroll(Line("New scanners"));
            settle();
            Phone.Tap(inside("The office is closed", BelralioResources.Favorites));
            tab(BelralioResources.Profile);
            // Favourites open from the profile counter, and only the first page of ten is loaded
            // at this point.
            var screen = tap(BelralioResources.FavoritesCaps);
            Assert.Contains("== < " + BelralioResources.Favorites + " ==", screen);
            Assert.Contains("Welcome to the new season!", screen);
            Assert.Contains("Inventory on Friday", screen);
            Assert.DoesNotContain("New safety rules for forklifts", screen);
            Assert.DoesNotContain("Please read this!", screen);

            // The list takes no scroll to its end in its first three seconds (HubListView).
            Thread.Sleep(3000);
            // After the wait, a scroll to the last row loads the next page, which brings in the
            // eleventh favourite.
            Phone.Scroll(Line("Inventory on Friday"));
            screen = settle();
            Assert.Contains("New safety rules for forklifts", screen);
            // Eleven rows in all: the nine starred in this test plus the two favourites of the
            // seed.
            Assert.Equal(11, Regex.Matches(screen, @"\] row: ").Count);
        }

        [Fact]
        public void B21_Notifications_ListedAndATapOpensThePost()
        {
            belralio();
            tab(BelralioResources.Profile);
            var screen = tap(BelralioResources.NotificationsCaps);
            Assert.Contains("Maria Ivanova commented: Welcome!", screen);
            // Tapping the notice opens the post it refers to on the Hub page.
            screen = tap(Line("Maria Ivanova commented: Welcome!"));
            Assert.Contains("== < Hub ==", screen);
            Assert.Contains("First day at the warehouse", screen);
        }

        [Fact]
        public void B21_Notifications_NoneShowsNoNotifications()
        {
            belralio();
            // Removing IVAN's notices from Store before opening the page leaves the app nothing to
            // list.
            Store.Notices.RemoveAll(n => n.Channel == "IVAN");
            tab(BelralioResources.Profile);
            var screen = tap(BelralioResources.NotificationsCaps);
            Assert.Contains(BelralioResources.NoNotifications, screen);
        }

        /// <summary>
        /// Returns the follow record from follower to following, or null when there is none;
        /// SingleOrDefault throws if Store holds the same pair twice.
        /// </summary>
        Server.Follow follow(string follower, string following) =>
            Store.Follows.SingleOrDefault(f => f.Follower == follower && f.Following == following);

        [Fact]
        public void B22_Channel_UnsubscribeSubscribeNotifyAndMessage()
        {
            belralio();
            // Tapping the author's name in a feed row opens that author's channel page.
            var screen = tap(inside("Big #sale", "Maria Ivanova"));
            Assert.Contains("@maria", screen);
            Assert.Contains("The coffee machine on floor 2 is fixed", screen);

            Phone.Tap(BelralioResources.UnSubscribe);
            // Unsubscribing asks for confirmation, and the follow record is gone only after Yes.
            Phone.Answer("Yes");
            settle();
            Assert.Null(follow("IVAN", "MARIA"));
            screen = tap(BelralioResources.Subscribe);
            Assert.NotNull(follow("IVAN", "MARIA"));
            Assert.Contains(BelralioResources.UnSubscribe, screen);

            Phone.Tap(BelralioResources.Notifications);
            Phone.Answer(BelralioResources.ReceiveNotifications);
            settle();
            Assert.True(follow("IVAN", "MARIA").Notify);

            // On another channel's page, the send button opens a chat with that channel rather
            // than a new post.
            screen = tap(BelralioResources.SendPost);
            Assert.Contains("== < Chat ==", screen);
            Assert.Contains("Hi Ivan! Are you coming today?", screen);
        }

        [Fact]
        public void B22_OwnChannel_IsNotOpened()
        {
            belralio();
            // Tapping one's own name leaves the feed as it is, with no channel page pushed.
            var screen = tap(inside("First day at the warehouse", "Ivan Petrov"));
            Assert.Contains("== < Feed ==", screen);
            Assert.DoesNotContain("== < Channel ==", screen);
        }

        [Fact]
        public void B23_FollowersAndFollowing_ListTheChannels_SubscribeAndOpen()
        {
            belralio();
            tab(BelralioResources.Profile);
            var screen = tap(BelralioResources.FollowingCaps);
            Assert.Contains("@news", screen);
            Assert.Contains("@warehouse", screen);
            // Only channels IVAN already follows are listed; @petr is not among them until the
            // follow made below.
            Assert.DoesNotContain("@petr", screen);

            Phone.Back();
            settle();
            screen = tap(BelralioResources.FollowersCaps);
            Assert.Contains("@maria", screen);
            Assert.DoesNotContain("@news", screen);
            // The schannel.png icon in Petr's row acts as the subscribe control, and tapping it
            // creates the follow from IVAN to PETR.
            screen = tap(inside("Petr Sidorov", "(schannel.png)"));
            Assert.NotNull(follow("IVAN", "PETR"));

            // Tapping the row itself, rather than its icon, opens the channel page.
            screen = tap(Line("Petr Sidorov"));
            Assert.Contains("== < Channel ==", screen);
            Assert.Contains("@petr", screen);
        }

        [Fact]
        public void B24_ChannelTypes_FromTheMenu_ListTheTypesChannels()
        {
            belralio();
            Phone.Menu();
            var screen = tap(BelralioResources.Types);
            Assert.Contains("Company", screen);
            Assert.Contains("Bots", screen);
            Assert.DoesNotContain("System", screen);
            // People is listed above Bots, and System is not offered at all.
            Assert.True(screen.IndexOf("People") < screen.IndexOf("Bots"));

            // The tap area inside the type's row.
            screen = tap((int.Parse(Line("Company")) + 1).ToString());
            Assert.Contains("== < Company ==", screen);
            Assert.Contains("Company News", screen);
            Assert.Contains("Warehouse", screen);
            Assert.DoesNotContain("Petr Sidorov", screen);
        }
    }
}
