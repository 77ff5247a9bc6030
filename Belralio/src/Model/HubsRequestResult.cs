/*
 * One page of hubs, read from the EVENTS key, together with the PAGESIZE value from the same
 * response.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class HubsRequestResult : Common.Core.Model.RequestResult
    {
        [JsonProperty("EVENTS")]
        public System.Collections.Generic.List<Belralio.Model.Hub> Hubs { get; set; }

        [JsonProperty("PAGESIZE")]
        public int PageSize { get; set; }
    }
}
