/*
 * Request result carrying a list of ContentField definitions under the JSON key CONTENTFIELDS.
 */
using System.Collections.Generic;
using Common.Core.Model;
using Newtonsoft.Json;

namespace Wms.Model
{
    public class ContentFieldsRequestResult : RequestResult
    {
        [JsonProperty("CONTENTFIELDS")]
        public List<ContentField> ContentFields { get; set; }
    }
}
