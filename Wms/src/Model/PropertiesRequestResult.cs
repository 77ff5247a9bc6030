/*
 * Properties response with content fields, access parameters and methods, plus a flag read from
 * the CANRESERVE key; apart from that flag it matches the position variant.
 */
using Common.Core.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Wms.Model
{
    public class PropertiesRequestResult : RequestResult
    {
        [JsonProperty("FIELDS")]
        public List<ContentField> Fields { get; set; }

        [JsonProperty("CANRESERVE")]
        public bool CanReserve { get; set; }

        [JsonProperty("ACCESSPARAMS")]
        public AccessParams AccessParams { get; set; }

        [JsonProperty("METHODS")]
        public List<Method> Methods { get; set; }
    }
}
