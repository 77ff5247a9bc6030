/*
 * One page of chat messages under MESSAGES, plus the PAGESIZE value read from the same response.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class MessagesRequestResult : Common.Core.Model.RequestResult
    {
        [JsonProperty("MESSAGES")]
        public System.Collections.Generic.List<Belralio.Model.Message> Messages { get; set; }

        [JsonProperty("PAGESIZE")]
        public int PageSize { get; set; }        
    }
}
