/*
 * Wraps hub list operations: listing, creating, updating, removing, reading hubs within a list and
 * toggling list and notification subscriptions, each as one WebServiceHelper.Execute call. Lists
 * are addressed by an integer id, and follower and channel codes are upper-cased with ?.ToUpper()
 * so nulls stay null. The two tag-based methods first convert ListTag items into plain
 * dictionaries with fixed keys, so only those three fields are taken from each tag.
 */
using Common.Core;
using Common.Core.Model;
using Belralio.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belralio.Repository
{
    public static class ListRepository
    {
        /// <summary>
        /// searchContent defaults to null, which goes out as a null CONTENT; retrievedQt goes out
        /// as RETRIEVED unchanged.
        /// </summary>
        public static Task<HubListsRequestResult> GetLists(string channelFollower, int retrievedQt, string searchContent = null)
        {
            return WebServiceHelper.Execute<HubListsRequestResult>(
                "EVENTS.LISTS.GET",
                new
                {
                    FOLLOWER = channelFollower?.ToUpper(),
                    RETRIEVED = retrievedQt,
                    CONTENT = searchContent
                });
        }

        public static Task<RequestResult> AddList(string name, string info, string channelCode, IEnumerable<ListTag> tags)
        {
            // Each tag becomes a dictionary with ID, CHANNEL and HASHTAG; for a tag with
            // ChannelCode "news" the entry carries CHANNEL "NEWS", and a null ChannelCode stays
            // null. A null tags argument throws in the foreach before any request, and an empty
            // one sends an empty TAGS list.
            var prepareTags = new List<Dictionary<string, object>>();
            foreach(var tag in tags)
            {
                prepareTags.Add(new Dictionary<string, object> {
                    { "ID", tag.Id },
                    { "CHANNEL", tag.ChannelCode?.ToUpper() },
                    { "HASHTAG", tag.Hashtag }
                });
            }
             
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.LIST.ADD",
                new { NAME = name, INFO = info, CHANNEL = channelCode?.ToUpper(), TAGS = prepareTags});
        }

        /// <summary>
        /// Overload that sends free-text keywords to a different method name; a bare null fourth
        /// argument is ambiguous between the two AddList overloads and needs a cast.
        /// </summary>
        public static Task<RequestResult> AddList(string name, string info, string channelCode, string keywords)
        {
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.LIST.ADDWITHWORDS",
                new { NAME = name, INFO = info, CHANNEL = channelCode?.ToUpper(), KEYWORDS = keywords });
        }

        public static Task<RequestResult> Remove(int listId)
        {
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.LIST.REMOVE",
                new { ID = listId });
        }

        public static Task<RequestResult> UpdateList(int listId, string name, string info, IEnumerable<ListTag> tags)
        {
            // Builds the same tag dictionaries as AddList, with the same null and empty behavior,
            // but the update payload carries no top-level CHANNEL.
            var prepareTags = new List<Dictionary<string, object>>();
            foreach (var tag in tags)
            {
                prepareTags.Add(new Dictionary<string, object> {
                    { "ID", tag.Id },
                    { "CHANNEL", tag.ChannelCode?.ToUpper() },
                    { "HASHTAG", tag.Hashtag  }
                });
            }

            return WebServiceHelper.Execute<RequestResult>(
               "EVENTS.LIST.UPDATE",
               new
               {
                   ID = listId,
                   NAME = name,
                   INFO = info,
                   TAGS = prepareTags
               });
        }

        /// <summary>
        /// Reads hubs within one list; searchContent narrows them as CONTENT and is not
        /// upper-cased. GetNextHubs sends the identical payload under the NEXT method name.
        /// </summary>
        public static Task<HubsRequestResult> GetPreviousHubs(
            int listId, System.DateTime time, string channelFollower, string searchContent)
        {
            return WebServiceHelper.Execute<HubsRequestResult>(
                "EVENTS.LIST.GET.PREVIOUS",
                new
                {
                    ID = listId,
                    TIME = time,
                    FOLLOWER = channelFollower?.ToUpper(),
                    CONTENT = searchContent
                }
            );
        }

        public static Task<HubsRequestResult> GetNextHubs(
            int listId, System.DateTime time, string channelFollower, string searchContent)
        {
            return WebServiceHelper.Execute<HubsRequestResult>(
                "EVENTS.LIST.GET.NEXT",
                new
                {
                    ID = listId,
                    TIME = time,
                    FOLLOWER = channelFollower?.ToUpper(),
                    CONTENT = searchContent
                }
            );
        }

        /// <summary>
        /// Subscribe, UnSubscribe and the two notification methods all send the same ID and
        /// FOLLOWER payload; only the method name tells them apart.
        /// </summary>
        public static Task<RequestResult> Subscribe(int listId, string channelFollower)
        {
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.LIST.SUBSCRIBE",
                new
                {
                    ID = listId,
                    FOLLOWER = channelFollower?.ToUpper()
                });
        }

        public static Task<RequestResult> UnSubscribe(int listId, string channelFollower)
        {
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.LIST.UNSUBSCRIBE",
                new
                {
                    ID = listId,
                    FOLLOWER = channelFollower?.ToUpper()
                });
        }

        public static Task<RequestResult> SubscribeNotifications(int listId, string channelFollower)
        {
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.LIST.NF.SUBSCRIBE",
                new
                {
                    ID = listId,
                    FOLLOWER = channelFollower?.ToUpper()
                });
        }

        public static Task<RequestResult> UnSubscribeNotifications(int listId, string channelFollower)
        {
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.LIST.NF.UNSUBSCRIBE",
                new
                {
                    ID = listId,
                    FOLLOWER = channelFollower?.ToUpper()
                });
        }
    }
}
