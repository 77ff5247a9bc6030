/*
 * Response for position properties carrying content fields, access parameters and available
 * methods, each read from its uppercase JSON key.
 */
using Common.Core.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Wms.Model
{
    public class PropertiesPositionRequestResult : RequestResult
    {
        [JsonProperty("FIELDS")]
        public List<ContentField> Fields { get; set; }

        [JsonProperty("ACCESSPARAMS")]
        public AccessParams AccessParams { get; set; }

        [JsonProperty("METHODS")]
        public List<Method> Methods { get; set; }
    }
}
