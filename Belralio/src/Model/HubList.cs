/*
 * JSON models for hub lists. HubList describes one list with its tags and subscription flags, and
 * HubListsRequestResult wraps the lists under LISTS.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class HubList
    {
        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("INFO")]
        public string Info { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        [JsonProperty("SOURCE")]
        public string Source { get; set; }

        /// <summary>
        /// Read from CWWID.
        /// </summary>
        [JsonProperty("CWWID")]
        public string ConfigurationWidgetId { get; set; }

        [JsonProperty("TAGS")]
        public System.Collections.Generic.List<ListTag> Tags { get; set; }

        /// <summary>
        /// IsSubscripted and IsNotificationSubscribed are separate flags, read from ISSUBSCRIPTED
        /// and NOTIFY.
        /// </summary>
        [JsonProperty("ISSUBSCRIPTED")]
        public bool IsSubscripted { get; set; }

        [JsonProperty("NOTIFY")]
        public bool IsNotificationSubscribed { get; set; }
    }

    public class HubListsRequestResult : Common.Core.Model.RequestResult
    {
        [JsonProperty("LISTS")]
        public System.Collections.Generic.List<Belralio.Model.HubList> Lists { get; set; }
    }
}
