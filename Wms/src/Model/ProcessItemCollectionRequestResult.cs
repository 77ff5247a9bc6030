/*
 * A batch of items from the server, with field definitions per item type keyed by string in
 * PROCESSITEMSPROPERTIES, a flag saying more data is available, and total and remaining position
 * counts with a load title.
 */
using System.Collections.Generic;
using Common.Core.Model;
using Newtonsoft.Json;

namespace Wms.Model
{
    public class ProcessItemCollectionRequestResult : RequestResult
    {
        public ProcessItemCollectionRequestResult()
        {
            // Starts with an empty list, so the collection is non-null before any JSON fills it.
            ProcessPositionsList = new List<Item>();
        }

        [JsonProperty("COLLECTION")]
        public List<Item> ProcessPositionsList { get; set; }

        [JsonProperty("PROCESSITEMSPROPERTIES")]
        public Dictionary<string, List<ContentField>> ProcessItemsProperties { get; set; }

		[JsonProperty("HASMOREDATA")]
		public bool HasMoreData { get; set; }

        [JsonProperty("POSQT")]
        public int TotalPositionQuantity { get; set; }

        [JsonProperty("RMPOSQT")]
        public int RemainPositionQuantity { get; set; }

        [JsonProperty("SHOWLOAD")]
        public bool ShowLoadQuantity { get; set; }

        [JsonProperty("LOADTITLE")]
        public string LoadTitle { get; set; }
    }
}
