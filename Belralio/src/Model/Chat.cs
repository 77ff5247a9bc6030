/*
 * JSON models for chats. ChatsRequestResult lists Chat records, and each Chat nests its members as
 * a ChatMembersRequestResult holding ChatChannel entries. ChatSettings repeats the member list,
 * notification flag and theme of one chat under the same JSON keys.
 */
using System;
using System.Collections.Generic;
using Common.Core.Helpers;
using Xamarin.Forms;

namespace Belralio.Model
{
    public class Chat
    {
        [Newtonsoft.Json.JsonProperty("ID")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("ICON")]
        public string Icon { get; set; }

        /// <summary>
        /// Channel code of the chat's initiator, read from ICHANNEL.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ICHANNEL")]
        public string InitiatorChannelCode { get; set; }

        [Newtonsoft.Json.JsonProperty("THEME")]
        public string Theme { get; set; }

        [Newtonsoft.Json.JsonProperty("LMESSAGE")]
        public string LastMessage { get; set; }

        /// <summary>
        /// Maps NOTIFY, whether notifications for this chat are on.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("NOTIFY")]
        public bool IsNotificationSubscribed { get; set; }

        [Newtonsoft.Json.JsonProperty("LMTS")]
        public DateTime LastMessageTimeStamp { get; set; }

        [Newtonsoft.Json.JsonProperty("ISDIALOG")]
        public bool IsDialog { get; set; }

        /// <summary>
        /// Members arrive as a nested result object rather than a bare list, so the list sits one
        /// level deeper under CHATMEMBERS.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("MEMBERS")]
        public ChatMembersRequestResult Members { get; set; }
    }

    public class ChatChannel
    {
        [Newtonsoft.Json.JsonProperty("CHANNEL")]
        public string Code { get; set; }

        [Newtonsoft.Json.JsonProperty("CHANNELNAME")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("ICON")]
        public string Icon { get; set; }

        /// <summary>
        /// Unlike ChannelTag.IconUrl, this has no profile.png fallback; the raw Icon value goes
        /// straight to GetContentFileUrl.
        /// </summary>
        public string IconUrl => this.Icon.GetContentFileUrl();

        [Newtonsoft.Json.JsonProperty("ISBOT")]
        public bool IsBot { get; set; }
    }

    public class ChatMembersRequestResult : Common.Core.Model.RequestResult
    {
        [Newtonsoft.Json.JsonProperty("CHATMEMBERS")]
        public List<ChatChannel> Members { get; set; }
    }

    public class ChatSettings : Common.Core.Model.RequestResult
    {
        [Newtonsoft.Json.JsonProperty("MEMBERS")]
        public ChatMembersRequestResult Members { get; set; }

        [Newtonsoft.Json.JsonProperty("NOTIFY")]
        public bool IsNotificationSubscribed { get; set; }

        [Newtonsoft.Json.JsonProperty("THEME")]
        public string Theme { get; set; }
    }

    public class ChatsRequestResult : Common.Core.Model.RequestResult
    {
        [Newtonsoft.Json.JsonProperty("CHATS")]
        public List<Chat> Chats { get; set; }
    }


}
