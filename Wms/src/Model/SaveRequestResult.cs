/*
 * Save response adding the list of label strings returned under PRINTLABELS.
 */
using Common.Core.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Wms.Model
{
    public class SaveRequestResult : RequestResult
    {
        [JsonProperty("PRINTLABELS")]
        public List<string> PrintLabels { get; set; }
    }
}
