/*
 * Result of scanning for an item: it may carry an item collection and an item to locate, plus
 * flags for rereading and showing the edit screen.
 */
using Common.Core.Model;
using Newtonsoft.Json;

namespace Wms.Model
{
    public class ItemScanRequestResult : RequestResult
    {
        [JsonProperty("ITEMCOLLECTION")]
        public ProcessItemCollectionRequestResult ItemList { get; set; }

        [JsonProperty("ITEMTOLOCATE")]
        public Item ItemToLocate { get; set; }

        [JsonProperty("REREAD")]
        public bool ReRead { get; set; }

        [JsonProperty("SHOWEDITSCREEN")]
        public bool ShowEditScreen { get; set; }
    }
}
