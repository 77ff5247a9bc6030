/*
 * Defines the Newtonsoft.Json-bound shapes for channels: a base Channel with profile fields,
 * counters and flags, two subclasses that extend it, a paged list result and a channel type
 * record. JsonProperty attributes fix the JSON keys, so renaming a C# property is harmless but
 * changing an attribute string breaks binding. Keys absent from a response leave properties at
 * their defaults: null strings, zero counts and false flags.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model
{
    /// <summary>
    /// Channel - организация, редакция или частное лицо, публикующий новости
    /// </summary>
    public class Channel
    {
        [JsonProperty("CODE")]
        public string Code { get; set; }

        [JsonProperty("DESCRIPTION")]
        public string Description { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        [JsonProperty("FOLLOWING")]
        public int Following { get; set; }
        
        [JsonProperty("FOLLOWERS")]
        public int Followers { get; set; }

        /// <summary>
        /// Several properties are named unlike their keys: LIKES feeds FavoritesCount, NOTICES
        /// feeds NotificationsCount, HUBSQT feeds HubCount and COLOR feeds AvatarColor, so search
        /// by key when tracing a server field.
        /// </summary>
        [JsonProperty("LIKES")]
        public int FavoritesCount { get; set; }
        
        [JsonProperty("NOTICES")]
        public int NotificationsCount { get; set; }

        [JsonProperty("HUBSQT")]
        public int HubCount { get; set; }

        [JsonProperty("SKYPE")]
        public string Skype { get; set; }

        [JsonProperty("MOBILE")]
        public string Mobile { get; set; }

        [JsonProperty("COLOR")]
        public string AvatarColor { get; set; }

        [JsonProperty("EMAIL")]
        public string Email { get; set; }

        [JsonProperty("MESSAGING")]
        public bool Messaging { get; set; }

        [JsonProperty("ISSUBSCRIPTED")]
        public bool IsSubscripted { get; set; }

        [JsonProperty("NOTIFY")]
        public bool IsNotificationSubscribed { get; set; }

        [JsonProperty("ISBOT")]
        public bool IsBot { get; set; }
    }

    /// <summary>
    /// Adds no members, so it deserializes exactly like Channel.
    /// </summary>
    public class ChannelDetails : Channel
    {
    }

    public class ChannelsRequestResult : Common.Core.Model.RequestResult
    {
        [JsonProperty("CHANNELS")]
        public List<Channel> Channels { get; set; }

        [JsonProperty("PAGESIZE")]
        public int PageSize { get; set; }
    }

    public class ChannelType
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        [JsonProperty("SORT")]
        public int Sort { get; set; }
    }

    /// <summary>
    /// Extends Channel with CANPOST, ACTIVE and a CABINETWIDGETCODE key that lands in WorkplaceId.
    /// </summary>
    public class UserChannel : Channel
    {
        [JsonProperty("CANPOST")]
        public bool CanPost { get; set; }

        [JsonProperty("ACTIVE")]
        public bool Active { get; set; }

        [JsonProperty("CABINETWIDGETCODE")]
        public string WorkplaceId { get; set; }
    }
}
