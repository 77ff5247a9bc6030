/*
 * Result of running a method on an item: an item, a success message, a ZPL label text and a REREAD
 * flag.
 */
using Common.Core.Model;
using Newtonsoft.Json;

namespace Wms.Model
{
    public class ItemMethodRequestResult : RequestResult
    {
        [JsonProperty("ITEM")]
        public Item Item { get; set; }
        [JsonProperty("SUCCESSMESSAGE")]
        public string SuccessMessage { get; set; }
        [JsonProperty("ZPLLABEL")]
        public string ZplLabel { get; set; }
        [JsonProperty("REREAD")]
        public bool ReRead { get; set; }
    }
}
