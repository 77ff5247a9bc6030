/*
 * Result of scanning for a process: it may carry a process collection and a process to locate,
 * plus flags for rereading, showing the edit screen and opening positions.
 */
using Common.Core.Model;
using Newtonsoft.Json;

namespace Wms.Model
{
    public class ProcessScanRequestResult : RequestResult
    {
        [JsonProperty("PROCESSCOLLECTION")]
        public ProcessCollectionRequestResult ProcessList { get; set; }

        [JsonProperty("PROCESSTOLOCATE")]
        public Process ProcessToLocate { get; set; }

        [JsonProperty("REREAD")]
        public bool ReRead { get; set; }

        [JsonProperty("SHOWEDITSCREEN")]
        public bool ShowEditScreen { get; set; }

        [JsonProperty("OPENPOSITIONS")]
        public bool OpenPositions { get; set; }
    }
}
