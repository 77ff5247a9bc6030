/*
 * Drives the Belralio app through the Phone helper and checks two things for each action: the
 * screen text and the records in Store. The actions covered are posting, reposting, unsharing,
 * list management and the list wizard. Each test starts with belralio() and then moves by tab, tap
 * and type. The tap and settle calls return the screen as a string, which the assertions search.
 * Every Store check comes after the tap that sends the request, since only then has the app
 * changed the record.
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
    /// Belralio's new posts, reposts, lists and the list wizard, against the stand-in server.
    /// </summary>
    [Collection("phone")]
    public class BelralioPostTests : BelralioTest
    {
        public BelralioPostTests(ITestOutputHelper output) : base(output)
        {
        }

        [Fact]
        public void B7_NewPost_FromProfile_ShowsOnTheProfile()
        {
            belralio();
            Phone.Tab(BelralioResources.Profile);
            settle();
            tap(BelralioResources.WritePost);
            // The count is taken before the blank send, so the next assertion can prove that an
            // empty message adds no post.
            var before = Store.Posts.Count;
            // Sending while the message is still blank keeps the new-post page open; its header
            // begins with "== < " and the page title.
            Assert.Contains("== < " + BelralioResources.NewPost, tap(BelralioResources.SendPost));
            Assert.Equal(before, Store.Posts.Count);
            Phone.Type(BelralioResources.EnterMessage, "Hello from the test");
            var screen = tap(BelralioResources.SendPost);
            // The post is stored under the signed-in channel IVAN with type C; in these tests C is
            // a new post, S a plain repost and Q a repost with a message.
            Assert.Contains(Store.Posts, p => p.Channel == "IVAN" && p.Content == "Hello from the test" && p.Type == "C");
            Assert.Contains("Hello from the test", screen);
        }

        [Fact]
        public void B8_RepostAndQuote_FromTheFeed()
        {
            belralio();
            // The Share tap is aimed through inside at the row with that post's text, so only this
            // post is shared.
            tap(inside("Welcome to the new season!", BelralioResources.Share));
            tap(BelralioResources.SendPost);
            // With no message typed, the repost is type S and points back to the shared post h1
            // through SourceId.
            Assert.Contains(Store.Posts, p => p.Channel == "IVAN" && p.Type == "S" && p.SourceId == "h1");

            tap(inside("New safety rules for forklifts", BelralioResources.Share));
            // Typing a repost message makes the share a quote, so the expected record is type Q
            // carrying that text.
            Phone.Type(BelralioResources.RepostMessage, "Read this");
            tap(BelralioResources.SendPost);
            Assert.Contains(Store.Posts, p => p.Channel == "IVAN" && p.Type == "Q" && p.Content == "Read this");
        }

        [Fact]
        public void B9_Unshare_DeletesTheReshareFromTheProfile()
        {
            belralio();
            Phone.Tab(BelralioResources.Profile);
            settle();
            // On the profile, Share on a post IVAN has already reshared leads to a Delete answer
            // instead of a new repost; h12 is the reshare that disappears.
            tap(inside("Quarterly results are out", BelralioResources.Share));
            Phone.Answer(BelralioResources.Delete);
            var screen = settle();
            Assert.DoesNotContain(Store.Posts, p => p.Id == "h12");
            Assert.DoesNotContain("Quarterly results are out", screen);
        }

        [Fact]
        public void B10_Lists_PullShowsNewOnes_DeleteRemoves()
        {
            belralio();
            Phone.Tab(BelralioResources.Lists);
            var screen = settle();
            Assert.Contains("Company and warehouse news", screen);
            Assert.Contains("Everything on sale", screen);

            // The list is added to Store directly, with no action in the app, so only the pull
            // below can bring it onto the screen.
            Store.Lists.Add(new Server.PostList { Id = 9, Name = "Drivers", Info = "Notes for drivers", Owner = "IVAN", Subscribers = { "IVAN" } });
            Phone.Pull(Line("Everything on sale"));
            Assert.Contains("Notes for drivers", settle());

            // List 2 is the one named Everything on sale, as the Store check on its Id confirms.
            screen = tap(inside("Everything on sale", BelralioResources.Delete));
            Assert.DoesNotContain(Store.Lists, l => l.Id == 2);
            Assert.DoesNotContain("Everything on sale", screen);
        }

        [Fact]
        public void B11_ListFeed_ShowsItsPosts_NotificationsOffAndOn()
        {
            belralio();
            Phone.Tab(BelralioResources.Lists);
            settle();
            var screen = tap("Everything on sale");
            Assert.Contains("Big #sale in our shop this weekend", screen);
            // The list feed shows only the list's posts, so a general feed post must be absent.
            Assert.DoesNotContain("Welcome to the new season!", screen);

            Phone.Tap(BelralioResources.Notifications);
            // The answer is assembled from resource words so it matches the action-sheet label;
            // choosing it removes IVAN from list 2's Notify set.
            Phone.Answer($"{BelralioResources.DoNot} {BelralioResources.ReceiveLowerCase} {BelralioResources.NotificationsLowerCase}");
            settle();
            Assert.DoesNotContain("IVAN", Store.Lists.First(l => l.Id == 2).Notify);
            Phone.Tap(BelralioResources.Notifications);
            Phone.Answer($"{BelralioResources.Receive} {BelralioResources.NotificationsLowerCase}");
            settle();
            Assert.Contains("IVAN", Store.Lists.First(l => l.Id == 2).Notify);
        }

        [Fact]
        public void B12_NewList_ThreeStepWizard_BlankNameIsRefused()
        {
            belralio();
            Phone.Tab(BelralioResources.Lists);
            settle();
            tap(BelralioResources.AddNewList);
            // Next with an empty name is refused: a notice appears and the name field is still on
            // screen.
            var screen = tap(BelralioResources.Next);
            Assert.Contains(Phone.Notices, n => n.Contains(BelralioResources.NeedToSetListName));
            Assert.Contains(BelralioResources.ListName, screen);

            Phone.Type(BelralioResources.ListName, "Drivers");
            Phone.Type(BelralioResources.ListDescription, "For drivers");
            tap(BelralioResources.Next);
            Phone.Type(BelralioResources.SearchChannels, "news");
            settle();
            // Searching news brings up @NEWS; tapping it adds that channel as a tag, which the
            // final Store check looks for.
            tap("@NEWS");
            tap(BelralioResources.Next);
            screen = tap(BelralioResources.Done);
            Assert.Contains(Store.Lists, l => l.Name == "Drivers" && l.Info == "For drivers" && l.Owner == "IVAN" && l.Tags.Any(t => t.Channel == "NEWS"));
            Assert.Contains("For drivers", screen);
        }

        [Fact]
        public void B12_CorrectList_SavesTheNewName()
        {
            belralio();
            Phone.Tab(BelralioResources.Lists);
            settle();
            tap("Everything on sale");
            Phone.Tap("More");
            Phone.Answer(BelralioResources.CorrectList);
            settle();
            Phone.Type(BelralioResources.ListName, "Big sales");
            // The two Next taps pass the remaining steps unchanged, so the list's existing #sale
            // tag must still be there after Done.
            tap(BelralioResources.Next);
            tap(BelralioResources.Next);
            tap(BelralioResources.Done);
            Assert.Equal("Big sales", Store.Lists.First(l => l.Id == 2).Name);
            Assert.Contains(Store.Lists.First(l => l.Id == 2).Tags, t => t.Hashtag == "#sale");
        }
    }
}
