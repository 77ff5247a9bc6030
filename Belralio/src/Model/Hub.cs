/*
 * JSON model for one hub entry in a feed, implementing IHub with upper-case JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class Hub : IHub
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        /// <summary>
        /// Paired with SourceHub, which holds a nested hub object under SOURCE.
        /// </summary>
        [JsonProperty("SOURCEHUBID")]
        public string SourceHubId { get; set; }

        [JsonProperty("CONTEXT")]
        public string Context { get; set; }

        [JsonProperty("DESCRIPTION")]
        public string Description { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        /// <summary>
        /// Read from COLOR, so the JSON name differs from the property name.
        /// </summary>
        [JsonProperty("COLOR")]
        public string AvatarColor { get; set; }

        [JsonProperty("CHANNELNAME")]
        public string ChannelName { get; set; }

        [JsonProperty("CHANNELCODE")]
        public string ChannelCode { get; set; }

        [JsonProperty("TIMESTAMP")]
        public DateTime TimeStamp { get; set; }

        [JsonProperty("FAVORITETIMESTAMP")]
        public DateTime FavoriteTimeStamp { get; set; }

        [JsonProperty("ISFAVORITE")]
        public bool IsFavorite { get; set; }

        [JsonProperty("HASCOMMENT")]
        public bool HasComments { get; set; }

        [JsonProperty("ISREHUB")]
        public bool IsRehubed { get; set; }

        [JsonProperty("SHOWQUOTE")]
        public bool ShowQuote { get; set; }

        /// <summary>
        /// This is the same type as the enclosing class, so source hubs can nest to any depth. It
        /// is null when SOURCE is absent.
        /// </summary>
        [JsonProperty("SOURCE")]
        public Hub SourceHub { get; set; }

        [JsonProperty("HUBTYPE")]
        public string HubType { get; set; }
    }
}
