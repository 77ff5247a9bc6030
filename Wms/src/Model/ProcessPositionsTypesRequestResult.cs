/*
 * Response listing a process's position types, each with an id, a name and a tab image name; the
 * icon helper downloads a tab icon from that name or uses a default when it is empty.
 */
using Common.Core.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Wms.Model
{
    public class ProcessPositionType
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("TABIMAGE")]
        public string TabImage { get; set; }
    }

    public class ProcessPositionTypesRequestResult : RequestResult
    {
        [JsonProperty("PROCESSITEMTYPES")]
        public List<ProcessPositionType> PositionTypes { get; set; }
    }
}
