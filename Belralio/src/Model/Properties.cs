/*
 * App-wide properties from the server: an access flag, a help link, content and widget URL masks,
 * the user's available channels, and flags for do-not-disturb and page tracking.
 */
using Common.Core.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Belralio.Model
{
    public class Properties : RequestResult
    {
        [JsonProperty("HASACCESS")]
        public bool HasAccess { get; set; }

        [JsonProperty("HELPLINK")]
        public string HelpLink { get; set; }

        [JsonProperty("DOWNLOADCONTENTMASK")]
        public string DownloadContentLinkMask { get; set; }

        [JsonProperty("UPLOADCONTENTMASK")]
        public string UploadContentLinkMask { get; set; }

        [JsonProperty("WIDGETMASK")]
        public string WidgetMask { get; set; }

        /// <summary>
        /// The user's channels arrive under USERCHANNELS but are exposed as AvailableChannels.
        /// </summary>
        [JsonProperty ("USERCHANNELS")]
        public List<UserChannel> AvailableChannels { get; set; }

        [JsonProperty("ALLOWNOTDISTURB")]
        public bool AllowNotDisturb { get; set; }

        [JsonProperty("TRACKPAGES")]
        public bool TrackPages { get; set; }
    }
}
