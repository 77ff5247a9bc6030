/*
 * JSON model for one chat message, with the author channel's name, code, icon and colour alongside
 * the content.
 */
using System;

namespace Belralio.Model
{
    public class Message
    {
        [Newtonsoft.Json.JsonProperty("ID")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("COLOR")]
        public string AvatarColor { get; set; }

        [Newtonsoft.Json.JsonProperty("CHATID")]
        public string ChatId { get; set; }

        [Newtonsoft.Json.JsonProperty("USERID")]
        public string UserId { get; set; }

        /// <summary>
        /// The message text comes from CONTENT but is exposed as Description.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("CONTENT")]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonProperty("ICON")]
        public string Icon { get; set; }

        [Newtonsoft.Json.JsonProperty("CHANNELNAME")]
        public string ChannelName { get; set; }

        /// <summary>
        /// The channel code is read from CHANNEL, not from CHANNELCODE as in Hub.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("CHANNEL")]
        public string ChannelCode { get; set; }

        [Newtonsoft.Json.JsonProperty("TIMESTAMP")]
        public DateTime TimeStamp { get; set; }
    }
}
