/*
 * Rule read from the JSON keys TEXT, AGGREGATIONFUNCTION and FIELD; ProcessItemProperties holds a
 * list of them.
 */
using Newtonsoft.Json;

namespace Wms.Model
{
    public class CellarRule
    {
        [JsonProperty("TEXT")]
        public string Text { get; set; }
        [JsonProperty("AGGREGATIONFUNCTION")]
        public int AggregationFuction { get; set; }
        [JsonProperty("FIELD")]
        public string Field { get; set; }
    }
}
