/*
 * Exposes channel operations as static calls that each pass an operation key and an anonymous
 * parameter object to WebServiceHelper.Execute, returning its task typed to the expected result.
 * Channel codes are upper-cased with ?. before sending, so a null code stays null rather than
 * throwing. Search text, type ids and tag parts go out unchanged. The only side effect beyond the
 * request is the local following counter that Subscribe and UnSubscribe adjust.
 */
using Common.Core;
using Common.Core.Model;
using Belralio.Model;
using Belralio.Tools;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belralio.Repository
{
    public static class ChannelsRepository
    {
        /// <summary>
        /// Only currentChannel is upper-cased; searchString keeps its case, and typeId is sent as
        /// null when the caller omits it.
        /// </summary>
        public static Task<ChannelsRequestResult> GetChannels(string currentChannel, int count, string searchString, string typeId = null)
        {
            return WebServiceHelper.Execute<ChannelsRequestResult>("EVENTS.CHANNELS.RETRIEVE", new
            {
                Count = count,
                SearchString = searchString,
                CurrentChannel = currentChannel?.ToUpper(),
                TypeId = typeId
            });
        }

        /// <summary>
        /// channelFollower travels as FollowerChannel and currentChannel as CurrentChannel, both
        /// upper-cased.
        /// </summary>
        public static Task<ChannelsRequestResult> GetFollowers(string channelFollower, string currentChannel)
        {
            return WebServiceHelper.Execute<ChannelsRequestResult>("EVENTS.CHANNELS.GETFOLLOWERS", new
            {
                CurrentChannel = currentChannel?.ToUpper(),
                FollowerChannel = channelFollower?.ToUpper()
            });
        }

        /// <summary>
        /// Same parameter shape as GetFollowers but with a different operation key; channelCode
        /// fills the CurrentChannel slot.
        /// </summary>
        public static Task<ChannelsRequestResult> GetFollowing(string channelFollower, string channelCode)
        {
            return WebServiceHelper.Execute<ChannelsRequestResult>("EVENTS.CHANNELS.GETFOLLOWING", new
            {
                CurrentChannel = channelCode?.ToUpper(),
                FollowerChannel = channelFollower?.ToUpper()
            });
        }

        /// <summary>
        /// The following counter is incremented synchronously before the request is issued, and
        /// nothing here adjusts it by the outcome of the returned task.
        /// </summary>
        public static Task<RequestResult> Subscribe(string channelFollower, string channelToFollow)
        {
            ChannelCountersService.IncrementUserProfileFollowingQt();

            return WebServiceHelper.Execute<RequestResult>("EVENTS.CHANNELS.SUBSCRIBE", new
            {
                FollowerChannel = channelFollower?.ToUpper(),
                FollowingChannel = channelToFollow?.ToUpper()
            });
        }

        /// <summary>
        /// Mirrors Subscribe: the counter is decremented before the request is sent, independent of
        /// its result.
        /// </summary>
        public static Task<RequestResult> UnSubscribe(string channelFollower, string channelToUnfollow)
        {
            ChannelCountersService.DecrementUserProfileFollowingQt();

            return WebServiceHelper.Execute<RequestResult>("EVENTS.CHANNELS.UNSUBSCRIBE", new
            {
                FollowerChannel = channelFollower?.ToUpper(),
                FollowingChannel = channelToUnfollow?.ToUpper()
            });
        }

        /// <summary>
        /// Notification subscription leaves the following counter untouched, unlike Subscribe.
        /// </summary>
        public static Task<RequestResult> SubscribeNotifications(string channelFollower, string channelToFollow)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.CHANNELS.NOTIFY", new
            {
                FollowerChannel = channelFollower?.ToUpper(),
                FollowingChannel = channelToFollow?.ToUpper()
            });
        }

        public static Task<RequestResult> UnSubscribeNotifications(string channelFollower, string channelToUnfollow)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.CHANNELS.UNNOTIFY", new
            {
                FollowerChannel = channelFollower?.ToUpper(),
                FollowingChannel = channelToUnfollow?.ToUpper()
            });
        }

        public static Task<List<ChannelType>> GetTypes()
        {
            // An empty anonymous object is still passed, so the request carries a parameter object
            // with no members.
            return WebServiceHelper.Execute<List<ChannelType>>("EVENTS.CHANNELS.GET.TYPES", new
            {
            });
        }

        public static Task<ChannelDetails> GetChannelDetails(string channelFollower, string channelCode)
        {
            return WebServiceHelper.Execute<ChannelDetails>("EVENTS.CHANNELS.GET.DETAILS", new
            {
                FollowerChannel = channelFollower?.ToUpper(),
                CurrentChannel = channelCode?.ToUpper()
            });
        }

        /// <summary>
        /// tagPart is sent without case change, so matching depends on the server's handling of
        /// case.
        /// </summary>
        public static Task<ChannelTagsRequestResult> GetChannelTags(string tagPart)
        {
            return WebServiceHelper.Execute<ChannelTagsRequestResult>("EVENTS.CHANNELTAG.GET", new
            {
                TagPart = tagPart
            });
        }

        /// <summary>
        /// The code is upper-cased like the other channel codes before being sent.
        /// </summary>
        public static Task<RequestResult> SetActive(string code)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.CHANNEL.SETACTIVE", new
            {
                Code = code?.ToUpper()
            });
        }
    }
}
