/*
 * Process method response adding, to the base result, a process, a success message, label text and
 * a ReRead flag, each read from its uppercase JSON key.
 */
using Common.Core.Model;
using Newtonsoft.Json;

namespace Wms.Model
{
    public class ProcessMethodRequestResult : RequestResult
    {
        [JsonProperty("PROCESS")]
        public Process Process { get; set; }

        [JsonProperty("SUCCESSMESSAGE")]
        public string SuccessMessage { get; set; }

        [JsonProperty("ZPLLABEL")]
        public string ZplLabel { get; set; }

        [JsonProperty("REREAD")]
        public bool ReRead { get; set; }
    }
}
