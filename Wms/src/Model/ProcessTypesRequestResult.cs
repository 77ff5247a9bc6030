/*
 * Deserialized response describing the available process types: each type carries its id, name,
 * menu grouping and image, opening mode, properties, cellar rules and per-key item properties, and
 * the response also carries a shared properties block. Newtonsoft maps each property by the
 * uppercase key in its attribute, so only those key strings must match the payload, while property
 * names can change freely.
 */
using Common.Core.Model;
using Belralio.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Wms.Model
{
    public class ProcessType
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("PROCESSPROPERTIES")]
        public ProcessProperties ProcessProperties { get; set; }

        [JsonProperty("OPENTYPE")]
        public int OpenType { get; set; }

        [JsonProperty("MENUGROUP")]
        public string MenuGroup { get; set; }

        [JsonProperty("CELLARRULELIST")]
        public List<CellarRule> CellarRuleList { get; set; }

        [JsonProperty("MENUIMAGE")]
        public string MenuImage { get; set; }

        [JsonProperty("PROCESSITEMPROPERTIES")]
        public Dictionary<string, ProcessItemProperties> ProcessItemProperties { get; set; }
    }

    public class ProcessTypesRequestResult : RequestResult
    {
        [JsonProperty("PROCESSTYPES")]
        public List<ProcessType> Types { get; set; }

        [JsonProperty("HUBBERPROPERTIES")]
        public Properties BelralioProperties { get; set; }
    }
}
