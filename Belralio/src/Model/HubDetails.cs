/*
 * Detailed form of a hub. It carries the same IHub fields as Hub, the result status from
 * RequestResult, the hub's hashtags, and MOBILEACTIONS as a two-level string-keyed map of objects.
 */
using System;
using Common.Core.Model;
using Belralio.ViewModel;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class HubDetails: RequestResult, IHub
    {
        [JsonProperty("TIMESTAMP")]
        public DateTime TimeStamp { get; set; }

        [JsonProperty("CONTEXT")]
        public string Context { get; set; }

        [JsonProperty("DESCRIPTION")]
        public string Description { get; set; }

        [JsonProperty("CHANNELNAME")]
        public string ChannelName { get; set; }

        [JsonProperty("CHANNELCODE")]
        public string ChannelCode { get; set; }

        [JsonProperty("MOBILEACTIONS")]
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>> MobileActions { get; set; }

        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        [JsonProperty("COLOR")]
        public string AvatarColor { get; set; }

        /// <summary>
        /// Hashtags come as plain strings here, not as HashTag objects with usage counts.
        /// </summary>
        [JsonProperty("HASHTAGS")]
        public System.Collections.Generic.List<string> HashTags { get; set; }

        [JsonProperty("ISFAVORITE")]
        public bool IsFavorite { get; set; }

        [JsonProperty("HASCOMMENT")]
        public bool HasComments { get; set; }

        [JsonProperty("ISREHUB")]
        public bool IsRehubed { get; set; }

        [JsonProperty("SOURCEHUBID")]
        public string SourceHubId { get; set; }

        [JsonProperty("SHOWQUOTE")]
        public bool ShowQuote { get; set; }

        /// <summary>
        /// The source is a plain Hub, so nested sources have no MobileActions or HashTags.
        /// </summary>
        [JsonProperty("SOURCE")]
        public Hub SourceHub { get; set; }

        [JsonProperty("HUBTYPE")]
        public string HubType { get; set; }

        [JsonProperty("FAVORITETIMESTAMP")]
        public DateTime FavoriteTimeStamp { get; set; }
    }
}
