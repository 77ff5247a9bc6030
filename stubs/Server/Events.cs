// Stand-in: the maker's web service — EVENTS.* (channels, posts, lists, notifications, appeals) and REMINDERS.*.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Server
{
    public class Channel
    {
        /// <summary>Upper case, without "@".</summary>
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public string Color { get; set; }
        public string Skype { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string TypeId { get; set; }
        public string WorkplaceId { get; set; }
        public bool Messaging { get; set; } = true;
        public bool IsBot { get; set; }
        public bool CanPost { get; set; } = true;
        public bool Active { get; set; } = true;
    }

    public class ChannelTypeInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public int Sort { get; set; }
    }

    public class Follow
    {
        public string Follower { get; set; }
        public string Following { get; set; }
        public bool Notify { get; set; }
    }

    /// <summary>A post ("hub"): Type "C" plain, "S" reshare of SourceId, "Q" quote of SourceId.</summary>
    public class Post
    {
        public string Id { get; set; }
        public string Channel { get; set; }
        public string Content { get; set; }
        public string Type { get; set; } = "C";
        public string SourceId { get; set; }
        public double Ago { get; set; }
        public DateTime Time { get; set; }
    }

    public class Favorite
    {
        public string Channel { get; set; }
        public string HubId { get; set; }
        public double Ago { get; set; }
        public DateTime Time { get; set; }
    }

    public class PostListTag
    {
        public int Id { get; set; }
        public string Hashtag { get; set; }
        public string Channel { get; set; }
    }

    /// <summary>A list: posts of its channels, with its hashtags or with its keywords.</summary>
    public class PostList
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Info { get; set; }
        public string Icon { get; set; }
        public string Owner { get; set; }
        public string WidgetId { get; set; }
        public List<string> Keywords { get; set; } = new List<string>();
        public List<PostListTag> Tags { get; set; } = new List<PostListTag>();
        public List<string> Subscribers { get; set; } = new List<string>();
        public List<string> Notify { get; set; } = new List<string>();
    }

    public class Notice
    {
        public int Id { get; set; }
        public string Channel { get; set; }
        public string Header { get; set; }
        public string Content { get; set; }
        public string Icon { get; set; }
        public string HubId { get; set; }
        public double Ago { get; set; }
        public DateTime Time { get; set; }
    }

    public class ReminderInfo
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool AllDay { get; set; }
        public double StartInHours { get; set; }
        public int DurationMinutes { get; set; }
        public string Location { get; set; }
        public int MethodId { get; set; }
        public int MinutesBefore { get; set; }
        public bool Active { get; set; } = true;
    }

    public class AppealType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public partial class Store
    {
        public const int HubPageSize = 10;
        public const int ChannelPageSize = 20;

        private static readonly Regex HashTagPattern = new Regex(@"#(\w+)");

        public List<Channel> Channels { get; private set; } = new List<Channel>();
        public List<ChannelTypeInfo> ChannelTypes { get; private set; } = new List<ChannelTypeInfo>();
        public List<Follow> Follows { get; private set; } = new List<Follow>();
        public List<Post> Posts { get; private set; } = new List<Post>();
        public List<Favorite> Favorites { get; private set; } = new List<Favorite>();
        public List<PostList> Lists { get; private set; } = new List<PostList>();
        public List<Notice> Notices { get; private set; } = new List<Notice>();
        public List<ReminderInfo> Reminders { get; private set; } = new List<ReminderInfo>();
        public List<AppealType> AppealTypes { get; private set; } = new List<AppealType>();
        public List<JsonObject> Appeals { get; } = new List<JsonObject>();
        public List<JsonObject> TrackedPages { get; } = new List<JsonObject>();

        private void LoadEvents(JsonObject seed)
        {
            Channels = Seed<Channel>(seed, "Channels");
            Channels.ForEach(ch => ch.Code = Code(ch.Code));
            ChannelTypes = Seed<ChannelTypeInfo>(seed, "ChannelTypes");
            Follows = Seed<Follow>(seed, "Follows");
            Posts = Seed<Post>(seed, "Posts");
            Posts.ForEach(p => p.Time = MinutesAgo(p.Ago));
            Favorites = Seed<Favorite>(seed, "Favorites");
            Favorites.ForEach(f => f.Time = MinutesAgo(f.Ago));
            Lists = Seed<PostList>(seed, "Lists");
            Notices = Seed<Notice>(seed, "Notices");
            Notices.ForEach(n => n.Time = MinutesAgo(n.Ago));
            Reminders = Seed<ReminderInfo>(seed, "Reminders");
            AppealTypes = Seed<AppealType>(seed, "AppealTypes");
        }

        public static string Code(string code) => (code ?? string.Empty).Trim().TrimStart('@').ToUpperInvariant();

        public Channel Ch(string code) => Channels.FirstOrDefault(ch => ch.Code == Code(code));

        public Post PostById(string id) => Posts.FirstOrDefault(p => p.Id == id);

        public Follow FollowOf(string follower, string following) =>
            Follows.FirstOrDefault(f => f.Follower == Code(follower) && f.Following == Code(following));

        private bool OwnChannel(Call c, string code) => c.User.Channels.Any(ch => Code(ch) == Code(code));

        private static bool IsStart(DateTime time) => time.Year < 1900;

        private void RegisterEvents()
        {
            Add("EVENTS.PROPERTIES.GET", true, c => Properties(c));
            Add("EVENTS.TRACKPAGE", true, c =>
            {
                TrackedPages.Add((JsonObject)c.Params.DeepClone());
                return Ok();
            });

            // Channels.
            Add("EVENTS.CHANNELS.RETRIEVE", true, c =>
            {
                var found = Channels.Where(ch => (string.IsNullOrEmpty(c.S("TypeId")) || ch.TypeId == c.S("TypeId")) &&
                                                 (string.IsNullOrWhiteSpace(c.S("SearchString")) || Has(ch.Name, c.S("SearchString").Trim()) ||
                                                  Has(ch.Code, Code(c.S("SearchString"))) || Has(ch.Description, c.S("SearchString").Trim())));
                return ChannelPage(found.OrderBy(ch => ch.Name).Skip(c.I("Count")).Take(ChannelPageSize), c.S("CurrentChannel"), ChannelPageSize);
            });
            Add("EVENTS.CHANNELS.GETFOLLOWERS", true, c => ChannelPage(
                Follows.Where(f => f.Following == Code(c.S("FollowerChannel"))).Select(f => Ch(f.Follower)), c.S("CurrentChannel"), 100));
            Add("EVENTS.CHANNELS.GETFOLLOWING", true, c => ChannelPage(
                Follows.Where(f => f.Follower == Code(c.S("FollowerChannel"))).Select(f => Ch(f.Following)), c.S("CurrentChannel"), 100));
            Add("EVENTS.CHANNELS.SUBSCRIBE", true, c => SetFollow(c, true, null));
            Add("EVENTS.CHANNELS.UNSUBSCRIBE", true, c => SetFollow(c, false, null));
            Add("EVENTS.CHANNELS.NOTIFY", true, c => SetFollow(c, true, true));
            Add("EVENTS.CHANNELS.UNNOTIFY", true, c => SetFollow(c, null, false));
            Add("EVENTS.CHANNELS.GET.TYPES", true, c => ChannelTypes.OrderBy(t => t.Sort)
                .Select(t => new Dictionary<string, object> { ["ID"] = t.Id, ["NAME"] = t.Name, ["ICON"] = t.Icon, ["SORT"] = t.Sort }).ToList());
            Add("EVENTS.CHANNELS.GET.DETAILS", true, c =>
            {
                var channel = Ch(c.S("CurrentChannel"));
                return channel == null ? Ok(("CODE", null)) : ChannelJson(channel, c.S("FollowerChannel"));
            });
            Add("EVENTS.CHANNELTAG.GET", true, c =>
            {
                var part = Code((c.S("TagPart") ?? string.Empty).Split(' ', '\n').LastOrDefault());
                var tags = Channels.Where(ch => ch.Code.StartsWith(part, StringComparison.Ordinal) || (ch.Name ?? string.Empty).StartsWith(part, StringComparison.OrdinalIgnoreCase))
                    .Select(ch => Ok(("NAME", ch.Name), ("CODE", "@" + ch.Code), ("FOLLOWING", Follows.Count(f => f.Following == ch.Code)), ("Icon", ch.Icon)))
                    .ToList();
                return Ok(("TAGS", tags));
            });
            Add("EVENTS.CHANNEL.SETACTIVE", true, c =>
            {
                if (!OwnChannel(c, c.S("Code")))
                {
                    return Fail("Not your channel");
                }
                c.User.Channels.ForEach(code => Ch(code).Active = Code(code) == Code(c.S("Code")));
                return Ok();
            });
            Add("EVENTS.CHANNEL.SETAVATAR", true, c =>
            {
                var channel = Ch(c.S("CHANNEL"));
                if (channel == null || !OwnChannel(c, channel.Code))
                {
                    return Fail("Not your channel");
                }
                if (string.IsNullOrEmpty(c.S("FILENAME")) || !Files.ContainsKey(c.S("FILENAME")))
                {
                    return Fail("The file was not uploaded");
                }
                channel.Icon = c.S("FILENAME");
                return Ok(("IMAGECODE", channel.Icon));
            });

            // Feeds.
            Add("EVENTS.HOME.GET.NEXT", true, c => Feed(HomePosts(c.S("FOLLOWER")), c, false));
            Add("EVENTS.HOME.GET.PREVIOUS", true, c => Feed(HomePosts(c.S("FOLLOWER")), c, true));
            Add("EVENTS.CHANNEL.GET.NEXT", true, c => Feed(Posts.Where(p => p.Channel == Code(c.S("CHANNEL"))), c, false));
            Add("EVENTS.CHANNEL.GET.PREVIOUS", true, c => Feed(Posts.Where(p => p.Channel == Code(c.S("CHANNEL"))), c, true));
            Add("EVENTS.FAVORITES.GET.NEXT", true, c => FavoriteFeed(c, false));
            Add("EVENTS.FAVORITES.GET.PREVIOUS", true, c => FavoriteFeed(c, true));
            Add("EVENTS.SEARCH.GET.NEXT", true, c => Feed(SearchPosts(c.S("CONTENT")), c, false));
            Add("EVENTS.SEARCH.GET.PREVIOUS", true, c => Feed(SearchPosts(c.S("CONTENT")), c, true));
            Add("EVENTS.LIST.GET.NEXT", true, c => Feed(ListPosts(c.I("ID"), c.S("CONTENT")), c, false));
            Add("EVENTS.LIST.GET.PREVIOUS", true, c => Feed(ListPosts(c.I("ID"), c.S("CONTENT")), c, true));
            Add("EVENTS.HASHTAG.GET", true, c =>
            {
                var part = (c.S("PARTIAL") ?? string.Empty).Trim().TrimStart('#');
                var tags = Posts.SelectMany(p => HashTags(p.Content)).GroupBy(t => t, StringComparer.OrdinalIgnoreCase)
                    .Where(g => g.Key.StartsWith(part, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(g => g.Count())
                    .Select(g => Ok(("VALUE", "#" + g.Key.ToLowerInvariant()), ("USAGESQT", g.Count()))).ToList();
                return Ok(("HASHTAGS", tags));
            });

            // Posts.
            Add("EVENTS.GET.DETAILS", true, c =>
            {
                var post = PostById(c.S("ID"));
                if (post == null)
                {
                    return Fail("The post was deleted");
                }
                var details = Ok();
                foreach (var pair in HubJson(post, c.S("FOLLOWER")))
                {
                    details[pair.Key] = pair.Value;
                }
                details["HASHTAGS"] = HashTags(post.Content).Select(t => "#" + t).Distinct().ToList();
                details["MOBILEACTIONS"] = new Dictionary<string, object>();
                return details;
            });
            Add("EVENTS.FAVORITES.ADD", true, c =>
            {
                if (PostById(c.S("ID")) == null)
                {
                    return Fail("The post was deleted");
                }
                if (!Favorites.Any(f => f.Channel == Code(c.S("FOLLOWER")) && f.HubId == c.S("ID")))
                {
                    Favorites.Add(new Favorite { Channel = Code(c.S("FOLLOWER")), HubId = c.S("ID"), Time = Trim(DateTime.Now) });
                }
                return Ok();
            });
            Add("EVENTS.FAVORITES.REMOVE", true, c =>
            {
                Favorites.RemoveAll(f => f.Channel == Code(c.S("FOLLOWER")) && f.HubId == c.S("ID"));
                return Ok();
            });
            Add("EVENTS.HUB.ADD", true, c => AddPost(c, "C", c.S("CONTENT"), null));
            Add("EVENTS.HUB.QUOTE", true, c => AddPost(c, "Q", c.S("CONTENT"), c.S("ID")));
            Add("EVENTS.HUB.SHARE", true, c => AddPost(c, "S", string.Empty, c.S("ID")));
            Add("EVENTS.HUB.UNSHARE", true, c =>
            {
                var follower = Code(c.S("FOLLOWER"));
                var post = PostById(c.S("ID"));
                var sourceId = post?.Type == "S" ? post.SourceId : c.S("ID");
                var shares = Posts.Where(p => p.Type == "S" && p.Channel == follower && p.SourceId == sourceId).ToList();
                if (!OwnChannel(c, follower) || shares.Count == 0)
                {
                    return Fail("The post is not shared");
                }
                shares.ForEach(RemovePost);
                return Ok();
            });
            Add("EVENTS.HUB.DELETE", true, c =>
            {
                var post = PostById(c.S("ID"));
                if (post == null || post.Channel != Code(c.S("FOLLOWER")) || !OwnChannel(c, post.Channel))
                {
                    return Fail("Only your own posts can be deleted");
                }
                RemovePost(post);
                return Ok();
            });

            // Lists.
            Add("EVENTS.LISTS.GET", true, c =>
            {
                var follower = Code(c.S("FOLLOWER"));
                var lists = Lists.Where(l => (l.Owner == follower || l.Subscribers.Contains(follower)) &&
                                             (string.IsNullOrWhiteSpace(c.S("CONTENT")) || Has(l.Name, c.S("CONTENT").Trim())))
                    .OrderBy(l => l.Id).Skip(c.I("RETRIEVED")).Select(l => ListJson(l, follower)).ToList();
                return Ok(("LISTS", lists));
            });
            Add("EVENTS.LIST.ADD", true, c => SaveList(c, new PostList { Id = Lists.Select(l => l.Id).DefaultIfEmpty(0).Max() + 1 }, true));
            Add("EVENTS.LIST.ADDWITHWORDS", true, c =>
            {
                var list = new PostList { Id = Lists.Select(l => l.Id).DefaultIfEmpty(0).Max() + 1 };
                list.Keywords = (c.S("KEYWORDS") ?? string.Empty).Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                return SaveList(c, list, true);
            });
            Add("EVENTS.LIST.UPDATE", true, c =>
            {
                var list = Lists.FirstOrDefault(l => l.Id == c.I("ID"));
                return list == null ? Fail("The list was deleted") : SaveList(c, list, false);
            });
            Add("EVENTS.LIST.REMOVE", true, c =>
            {
                var list = Lists.FirstOrDefault(l => l.Id == c.I("ID"));
                if (list == null || !OwnChannel(c, list.Owner))
                {
                    return Fail("Only your own lists can be deleted");
                }
                Lists.Remove(list);
                return Ok();
            });
            Add("EVENTS.LIST.SUBSCRIBE", true, c => ListFlag(c, l => l.Subscribers, true));
            Add("EVENTS.LIST.UNSUBSCRIBE", true, c => ListFlag(c, l => l.Subscribers, false));
            Add("EVENTS.LIST.NF.SUBSCRIBE", true, c => ListFlag(c, l => l.Notify, true));
            Add("EVENTS.LIST.NF.UNSUBSCRIBE", true, c => ListFlag(c, l => l.Notify, false));

            // Notifications, appeals, reminders.
            Add("EVENTS.NOTIFICATIONS.GET.NEXT", true, c => NoticeFeed(c, false));
            Add("EVENTS.NOTIFICATIONS.GET.PREV", true, c => NoticeFeed(c, true));
            Add("EVENTS.RETREIVEAPPEALS", true, c => AppealTypes.Select(a => new Dictionary<string, object> { ["ID"] = a.Id, ["NAME"] = a.Name }).ToList());
            Add("EVENTS.SENDAPPEAL", true, c =>
            {
                if (string.IsNullOrWhiteSpace(c.S("MESSAGE")))
                {
                    return Fail("The message is empty");
                }
                if (AppealTypes.All(a => a.Id != c.I("APPEALTYPE")))
                {
                    return Fail("Unknown appeal type");
                }
                var appeal = (JsonObject)c.Params.DeepClone();
                appeal["USERID"] = c.User.Id;
                Appeals.Add(appeal);
                return Ok();
            });
            Add("REMINDERS.RETRIEVEALL", true, c =>
            {
                var mine = Reminders.Where(r => r.UserId == null || r.UserId == c.User.Id).ToList();
                return Ok(("ACTIVEREMINDERS", mine.Where(r => r.Active).Select(ReminderJson).ToList()),
                          ("DISABLEDREMINDERS", mine.Where(r => !r.Active).Select(ReminderJson).ToList()));
            });
        }

        public Dictionary<string, object> Properties(Call c) => Ok(
            ("HASACCESS", true),
            ("HELPLINK", c.BaseUrl + "/Widget/HELP"),
            ("DOWNLOADCONTENTMASK", c.BaseUrl + "/Files/{0}"),
            ("UPLOADCONTENTMASK", c.BaseUrl + "/UploadFile"),
            ("WIDGETMASK", c.BaseUrl + "/Widget/{0}"),
            ("USERCHANNELS", c.User.Channels.Select(Ch).Where(ch => ch != null).Select(ch =>
            {
                var json = ChannelJson(ch, ch.Code);
                json["CANPOST"] = ch.CanPost;
                json["ACTIVE"] = ch.Active;
                json["CABINETWIDGETCODE"] = ch.WorkplaceId;
                return json;
            }).ToList()),
            ("ALLOWNOTDISTURB", true),
            ("TRACKPAGES", true));

        public Dictionary<string, object> ChannelJson(Channel ch, string viewer)
        {
            var follow = FollowOf(viewer, ch.Code);
            return new Dictionary<string, object>
            {
                ["CODE"] = ch.Code,
                ["DESCRIPTION"] = ch.Description,
                ["NAME"] = ch.Name,
                ["ICON"] = ch.Icon,
                ["FOLLOWING"] = Follows.Count(f => f.Follower == ch.Code),
                ["FOLLOWERS"] = Follows.Count(f => f.Following == ch.Code),
                ["LIKES"] = Favorites.Count(f => f.Channel == ch.Code),
                ["NOTICES"] = Notices.Count(n => n.Channel == ch.Code),
                ["HUBSQT"] = Posts.Count(p => p.Channel == ch.Code),
                ["SKYPE"] = ch.Skype,
                ["MOBILE"] = ch.Mobile,
                ["COLOR"] = ch.Color,
                ["EMAIL"] = ch.Email,
                ["MESSAGING"] = ch.Messaging,
                ["ISSUBSCRIPTED"] = follow != null,
                ["NOTIFY"] = follow?.Notify ?? false,
                ["ISBOT"] = ch.IsBot
            };
        }

        private object ChannelPage(IEnumerable<Channel> channels, string viewer, int pageSize) =>
            Ok(("CHANNELS", channels.Where(ch => ch != null).Select(ch => ChannelJson(ch, viewer)).ToList()), ("PAGESIZE", pageSize));

        /// <summary>subscribe: true follow, false unfollow, null keep; notify: true/false set, null keep.</summary>
        private object SetFollow(Call c, bool? subscribe, bool? notify)
        {
            var follower = Code(c.S("FollowerChannel"));
            var following = Code(c.S("FollowingChannel"));
            if (!OwnChannel(c, follower) || Ch(following) == null || follower == following)
            {
                return Fail("Cannot subscribe to this channel");
            }
            var follow = FollowOf(follower, following);
            if (subscribe == false)
            {
                Follows.Remove(follow);
                return Ok();
            }
            if (follow == null)
            {
                if (subscribe != true)
                {
                    return Fail("You are not subscribed to this channel");
                }
                follow = new Follow { Follower = follower, Following = following };
                Follows.Add(follow);
            }
            follow.Notify = notify ?? follow.Notify;
            return Ok();
        }

        private IEnumerable<Post> HomePosts(string follower)
        {
            var code = Code(follower);
            return Posts.Where(p => p.Channel == code || FollowOf(code, p.Channel) != null);
        }

        private IEnumerable<Post> SearchPosts(string content) =>
            string.IsNullOrWhiteSpace(content) ? Enumerable.Empty<Post>() : Posts.Where(p => Has(p.Content, content.Trim()));

        private IEnumerable<Post> ListPosts(int id, string content)
        {
            var list = Lists.FirstOrDefault(l => l.Id == id);
            if (list == null)
            {
                return Enumerable.Empty<Post>();
            }
            return Posts.Where(p => list.Tags.Any(t => (!string.IsNullOrEmpty(t.Channel) && Code(t.Channel) == p.Channel) ||
                                                       (!string.IsNullOrEmpty(t.Hashtag) && HashTags(p.Content).Any(h => Same(h, t.Hashtag.Trim().TrimStart('#'))))) ||
                                    list.Keywords.Any(k => Has(p.Content, k)))
                        .Where(p => string.IsNullOrWhiteSpace(content) || Has(p.Content, content.Trim()));
        }

        /// <summary>PREVIOUS: older than TIME (the newest page when TIME is empty); NEXT: newer than TIME.</summary>
        private object Feed(IEnumerable<Post> posts, Call c, bool previous, Func<Post, DateTime> key = null)
        {
            key = key ?? (p => p.Time);
            var time = c.T("TIME");
            var page = previous
                ? posts.Where(p => IsStart(time) || key(p) < time).OrderByDescending(key).Take(HubPageSize)
                : posts.Where(p => IsStart(time) || key(p) > time).OrderByDescending(key).Take(IsStart(time) ? HubPageSize : 100);
            return Ok(("EVENTS", page.Select(p => HubJson(p, c.S("FOLLOWER"))).ToList()), ("PAGESIZE", HubPageSize));
        }

        private object FavoriteFeed(Call c, bool previous)
        {
            var follower = Code(c.S("FOLLOWER"));
            var times = Favorites.Where(f => f.Channel == follower).ToDictionary(f => f.HubId, f => f.Time);
            return Feed(Posts.Where(p => times.ContainsKey(p.Id)), c, previous, p => times[p.Id]);
        }

        public Dictionary<string, object> HubJson(Post post, string viewer, bool withSource = true)
        {
            var channel = Ch(post.Channel) ?? new Channel { Code = post.Channel };
            var favorite = Favorites.FirstOrDefault(f => f.Channel == Code(viewer) && f.HubId == post.Id);
            var source = post.SourceId == null ? null : PostById(post.SourceId);
            var original = post.Type == "S" ? post.SourceId : post.Id;
            return new Dictionary<string, object>
            {
                ["ID"] = post.Id,
                ["SOURCEHUBID"] = post.SourceId,
                ["CONTEXT"] = post.Type == "S" ? channel.Name + " shared" : null,
                ["DESCRIPTION"] = post.Content,
                ["ICON"] = channel.Icon,
                ["COLOR"] = channel.Color,
                ["CHANNELNAME"] = channel.Name,
                ["CHANNELCODE"] = channel.Code,
                ["TIMESTAMP"] = post.Time,
                ["FAVORITETIMESTAMP"] = favorite?.Time ?? DateTime.MinValue,
                ["ISFAVORITE"] = favorite != null,
                ["HASCOMMENT"] = Messages.Any(m => m.ChatId == post.Id),
                ["ISREHUB"] = Posts.Any(p => p.Type == "S" && p.Channel == Code(viewer) && p.SourceId == original),
                ["SHOWQUOTE"] = post.Type == "Q",
                ["SOURCE"] = withSource && source != null ? HubJson(source, viewer, false) : null,
                ["HUBTYPE"] = post.Type
            };
        }

        private static IEnumerable<string> HashTags(string content) =>
            HashTagPattern.Matches(content ?? string.Empty).Select(m => m.Groups[1].Value);

        private object AddPost(Call c, string type, string content, string sourceId)
        {
            var channel = Ch(c.S("FOLLOWER"));
            if (channel == null || !OwnChannel(c, channel.Code) || !channel.CanPost)
            {
                return Fail("You cannot post in this channel");
            }
            if (type != "S" && string.IsNullOrWhiteSpace(content))
            {
                return Fail("The text is empty");
            }
            var source = sourceId == null ? null : PostById(sourceId);
            if (sourceId != null)
            {
                if (source == null)
                {
                    return Fail("The post was deleted");
                }
                if (source.Type == "S")
                {
                    source = PostById(source.SourceId);
                }
                if (type == "S" && (source.Channel == channel.Code || Posts.Any(p => p.Type == "S" && p.Channel == channel.Code && p.SourceId == source.Id)))
                {
                    return Fail("The post cannot be shared again");
                }
            }
            var post = new Post { Id = NewId("h"), Channel = channel.Code, Content = content ?? string.Empty, Type = type, SourceId = source?.Id, Time = Trim(DateTime.Now) };
            Posts.Add(post);
            var followers = Follows.Where(f => f.Following == channel.Code).ToList();
            foreach (var follow in followers.Where(f => f.Notify))
            {
                Notices.Add(new Notice
                {
                    Id = Notices.Select(n => n.Id).DefaultIfEmpty(0).Max() + 1, Channel = follow.Follower, Header = channel.Name,
                    Content = type == "S" ? channel.Name + " shared a post" : content, Icon = channel.Icon, HubId = post.Id, Time = post.Time
                });
            }
            Push(followers.Select(f => UserOfChannel(f.Follower)?.Id), "HubIncome", channel.Name + ": " + (type == "S" ? "shared a post" : content),
                 new Dictionary<string, object> { ["HUBID"] = post.Id, ["CHANNELCODE"] = channel.Code, ["CHANNELNAME"] = channel.Name, ["TIMESTAMP"] = post.Time });
            return Ok(("ID", post.Id));
        }

        private void RemovePost(Post post)
        {
            Posts.Remove(post);
            Favorites.RemoveAll(f => f.HubId == post.Id);
            Messages.RemoveAll(m => m.ChatId == post.Id);
            Posts.Where(p => p.Type == "S" && p.SourceId == post.Id).ToList().ForEach(RemovePost);
        }

        private Dictionary<string, object> ListJson(PostList list, string viewer) => new Dictionary<string, object>
        {
            ["ID"] = list.Id,
            ["NAME"] = list.Name,
            ["INFO"] = list.Info,
            ["ICON"] = list.Icon,
            ["SOURCE"] = list.Owner,
            ["CWWID"] = list.WidgetId,
            ["TAGS"] = list.Tags.Select(t => new Dictionary<string, object>
            {
                ["ID"] = t.Id,
                ["HASHTAGNAME"] = t.Hashtag,
                ["CHANNELCODE"] = string.IsNullOrEmpty(t.Channel) ? null : Code(t.Channel),
                ["CHANNELNAME"] = string.IsNullOrEmpty(t.Channel) ? null : Ch(t.Channel)?.Name
            }).ToList(),
            ["ISSUBSCRIPTED"] = list.Subscribers.Contains(Code(viewer)),
            ["NOTIFY"] = list.Notify.Contains(Code(viewer))
        };

        private object SaveList(Call c, PostList list, bool isNew)
        {
            if (string.IsNullOrWhiteSpace(c.S("NAME")))
            {
                return Fail("Set the name of the list");
            }
            if (isNew)
            {
                if (!OwnChannel(c, c.S("CHANNEL")))
                {
                    return Fail("Not your channel");
                }
                list.Owner = Code(c.S("CHANNEL"));
                list.Subscribers.Add(list.Owner);
            }
            else if (!OwnChannel(c, list.Owner))
            {
                return Fail("Only your own lists can be changed");
            }
            list.Name = c.S("NAME").Trim();
            list.Info = c.S("INFO");
            if (c.A("TAGS") != null)
            {
                var id = Lists.SelectMany(l => l.Tags).Select(t => t.Id).DefaultIfEmpty(0).Max();
                list.Tags = c.A("TAGS").OfType<JsonObject>().Select(t => new PostListTag
                {
                    Id = ++id,
                    Channel = string.IsNullOrWhiteSpace(Call.Text(t["CHANNEL"])) ? null : Code(Call.Text(t["CHANNEL"])),
                    Hashtag = string.IsNullOrWhiteSpace(Call.Text(t["HASHTAG"])) ? null : Call.Text(t["HASHTAG"]).Trim()
                }).Where(t => t.Channel != null || t.Hashtag != null).ToList();
            }
            if (isNew)
            {
                Lists.Add(list);
            }
            return Ok(("ID", list.Id));
        }

        private object ListFlag(Call c, Func<PostList, List<string>> set, bool on)
        {
            var list = Lists.FirstOrDefault(l => l.Id == c.I("ID"));
            var follower = Code(c.S("FOLLOWER"));
            if (list == null || !OwnChannel(c, follower))
            {
                return Fail("The list was deleted");
            }
            set(list).Remove(follower);
            if (on)
            {
                set(list).Add(follower);
            }
            return Ok();
        }

        private object NoticeFeed(Call c, bool previous)
        {
            var time = c.T("TIME");
            var mine = Notices.Where(n => n.Channel == Code(c.S("FOLLOWER")));
            var page = previous
                ? mine.Where(n => IsStart(time) || n.Time < time).OrderByDescending(n => n.Time).Take(HubPageSize)
                : mine.Where(n => IsStart(time) || n.Time > time).OrderByDescending(n => n.Time).Take(100);
            return Ok(("NOTIFICATIONS", page.Select(n => new Dictionary<string, object>
            {
                ["ID"] = n.Id,
                ["CONTENT"] = n.Content,
                ["ICON"] = n.Icon,
                ["HEADER"] = n.Header,
                ["TIMESTAMP"] = n.Time,
                ["PARAMS"] = JsonSerializer.Serialize(new { Payload = new { HUBID = n.HubId } })
            }).ToList()), ("PAGESIZE", HubPageSize));
        }

        private static Dictionary<string, object> ReminderJson(ReminderInfo r)
        {
            var start = r.AllDay ? DateTime.Today.AddDays(Math.Floor(r.StartInHours / 24)) : Trim(DateTime.Now.AddHours(r.StartInHours));
            return new Dictionary<string, object>
            {
                ["Id"] = r.Id,
                ["Name"] = r.Name,
                ["Description"] = r.Description,
                ["AllDay"] = r.AllDay,
                ["Start"] = start,
                ["End"] = r.AllDay ? start.AddDays(1) : start.AddMinutes(r.DurationMinutes),
                ["Location"] = r.Location,
                ["MethodId"] = r.MethodId,
                ["MinutesBefore"] = r.MinutesBefore
            };
        }
    }
}
