/*
 * A batch of processes from the server, with field definitions per process type keyed by string in
 * PROCESSESPROPERTIES, a flag saying more data is available, and total and remaining counts with a
 * load title.
 */
using System.Collections.Generic;
using Common.Core.Model;
using Newtonsoft.Json;

namespace Wms.Model
{
    public class ProcessCollectionRequestResult : RequestResult
    {
        public ProcessCollectionRequestResult()
        {
            // Starts with an empty list, so the collection is non-null before any JSON fills it.
            ProcessesList = new List<Process>();
        }

        [JsonProperty("COLLECTION")]
        public List<Process> ProcessesList { get; set; }

        [JsonProperty("PROCESSESPROPERTIES")]
        public Dictionary<string, List<ContentField>> ProcessesProperties { get; set; }

        [JsonProperty("HASMOREDATA")]
        public bool HasMoreData { get; set; }

        [JsonProperty("PROCQT")]
        public int TotalProcessCount { get; set; }

        [JsonProperty("RMPROCQT")]
        public int RemainProcessCount { get; set; }

        [JsonProperty("SHOWLOAD")]
        public bool ShowLoadQuantity { get; set; }

        [JsonProperty("LOADTITLE")]
        public string LoadTitle { get; set; }
    }
}
