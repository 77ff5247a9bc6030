/*
 * Issues every hub feed, search, detail, favorite and authoring request as one
 * WebServiceHelper.Execute call each. Feeds come in Next/Previous pairs that send the same TIME
 * and channel fields and differ only in the method name, so paging logic lives with the callers.
 * Authoring calls also adjust the user profile hub counter in ChannelCountersService before the
 * request is made, independent of its result; UnshareHub leaves the counter alone. Follower and
 * channel codes are upper-cased with ?.ToUpper(), keeping nulls null.
 */
using System;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Model;
using Belralio.Model;
using Belralio.Tools;

namespace Belralio.Repository
{
    public static class HubsRepository
    {
        /// <summary>
        /// TIME is the DateTime passed in, handed on unchanged here.
        /// </summary>
        public static Task<HubsRequestResult> GetNextHubs(string channelFollower, DateTime time)
        {
            return WebServiceHelper.Execute<HubsRequestResult>(
                "EVENTS.HOME.GET.NEXT",
                new { TIME = time, FOLLOWER = channelFollower?.ToUpper() }
            );
        }

        public static Task<HubsRequestResult> GetPreviousHubs(string channelFollower, DateTime time)
        {
            return WebServiceHelper.Execute<HubsRequestResult>(
                "EVENTS.HOME.GET.PREVIOUS",
                new { TIME = time, FOLLOWER = channelFollower?.ToUpper() }
            );
        }

        public static Task<HubsRequestResult> GetFavoriteNextHubs(string channelFollower, DateTime time)
        {
            return WebServiceHelper.Execute<HubsRequestResult>(
                "EVENTS.FAVORITES.GET.NEXT",
                new { TIME = time, FOLLOWER = channelFollower?.ToUpper() }
            );
        }

        public static Task<HubsRequestResult> GetFavoritePreviousHubs(string channelFollower, DateTime time)
        {
            return WebServiceHelper.Execute<HubsRequestResult>(
                "EVENTS.FAVORITES.GET.PREVIOUS",
                new { TIME = time, FOLLOWER = channelFollower?.ToUpper() }
            );
        }

        /// <summary>
        /// Search carries no follower; the content text is sent as given, without upper-casing.
        /// </summary>
        public static Task<HubsRequestResult> SearchNextHubs(DateTime time, string content)
        {
            return WebServiceHelper.Execute<HubsRequestResult>(
                "EVENTS.SEARCH.GET.NEXT",
                new { TIME = time, CONTENT = content }
            );
        }

        public static Task<HubsRequestResult> SearchPreviousHubs(DateTime time, string content)
        {
            return WebServiceHelper.Execute<HubsRequestResult>(
                "EVENTS.SEARCH.GET.PREVIOUS",
                new { TIME = time, CONTENT = content }
            );
        }
        /// <summary>
        /// The partial text is sent as PARTIAL; only this method uses that key.
        /// </summary>
        public static Task<HashTagsRequestResult> GetHashTags(string content)
        {
            return WebServiceHelper.Execute<HashTagsRequestResult>(
                "EVENTS.HASHTAG.GET",
                new { PARTIAL = content }
            );
        }

        /// <summary>
        /// Sends two codes, the follower and the target channel, each upper-cased separately;
        /// passing them in the wrong order still compiles since both are strings.
        /// </summary>
        public static Task<HubsRequestResult> ChannelGetNext(string channelFollower, string channelCode, DateTime time)
        {
            return WebServiceHelper.Execute<HubsRequestResult>(
                "EVENTS.CHANNEL.GET.NEXT",
                new { TIME = time, FOLLOWER = channelFollower?.ToUpper(), CHANNEL = channelCode?.ToUpper() }
            );
        }

        public static Task<HubsRequestResult> ChannelGetPrevious(string channelFollower, string channelCode, DateTime time)
        {
            return WebServiceHelper.Execute<HubsRequestResult>(
                "EVENTS.CHANNEL.GET.PREVIOUS",
                new { TIME = time, FOLLOWER = channelFollower?.ToUpper(), CHANNEL = channelCode?.ToUpper() }
            );
        }

        /// <summary>
        /// The result type is HubDetails itself rather than a RequestResult wrapper.
        /// </summary>
        public static Task<HubDetails> GetHubDetails(string channelFollower, string hubId)
        {
            return WebServiceHelper.Execute<HubDetails>(
                "EVENTS.GET.DETAILS",
                new { ID = hubId, FOLLOWER = channelFollower?.ToUpper() }
            );
        }

        /// <summary>
        /// AddToFavorites and RemoveFromFavorites send the same ID and FOLLOWER pair; only the
        /// method name differs.
        /// </summary>
        public static Task<RequestResult> AddToFavorites(string channelFollower, string hubId)
        {
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.FAVORITES.ADD",
                new { ID = hubId, FOLLOWER = channelFollower?.ToUpper() }
            );
        }

        public static Task<RequestResult> RemoveFromFavorites(string channelFollower, string hubId)
        {
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.FAVORITES.REMOVE",
                new { ID = hubId, FOLLOWER = channelFollower?.ToUpper() }
            );
        }

        public static Task<RequestResult> DeleteHub(string channelFollower, string hubId)
        {
            // The counter is decremented synchronously, before the request starts, and nothing
            // here reverses it afterwards.
            ChannelCountersService.DecrementUserProfileHubsQt();
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.HUB.DELETE",
                new { ID = hubId, FOLLOWER = channelFollower?.ToUpper() }
            );

        }

        public static Task<RequestResult> AddHub(string channelFollower, string content)
        {
            // Incremented before the request starts; AddHub, ShareHub and QuoteHub all raise the
            // counter through the same call.
            ChannelCountersService.IncrementUserProfileHubsQt();
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.HUB.ADD",
                new { FOLLOWER = channelFollower?.ToUpper(), CONTENT = content }
            );
        }

        public static Task<RequestResult> ShareHub(string sourceHubId)
        {
            ChannelCountersService.IncrementUserProfileHubsQt();
            // The follower comes from Settings.CurrentChannel rather than a parameter; only Code
            // is null-conditional, so CurrentChannel itself must be set.
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.HUB.SHARE",
                new { FOLLOWER = Settings.CurrentChannel.Code?.ToUpper(), ID = sourceHubId }
            );
        }

        /// <summary>
        /// Unlike ShareHub, awaits the call and returns its result without touching the hub
        /// counter, so unsharing does not lower the local count.
        /// </summary>
        public static async Task<RequestResult> UnshareHub(string hubId)
        {
            var result = await WebServiceHelper.Execute<RequestResult>(
                "EVENTS.HUB.UNSHARE",
                new { FOLLOWER = Settings.CurrentChannel.Code?.ToUpper(), ID = hubId }
            );
            return result;
        }

        public static Task<RequestResult> QuoteHub(string channelFollower, string content, string sourceHubId)
        {
            // Sends the new text as CONTENT and the quoted hub's id as ID, after raising the
            // counter.
            ChannelCountersService.IncrementUserProfileHubsQt();
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.HUB.QUOTE",
                new { FOLLOWER = channelFollower?.ToUpper(), CONTENT= content, ID = sourceHubId}
            );
        }
    }
}
