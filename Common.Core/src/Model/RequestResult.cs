using Newtonsoft.Json;

namespace Common.Core.Model
{
    /// <summary>
    /// Outcome of a server call; the base of every result type read from the server.
    /// </summary>
    public class RequestResult
    {
        [JsonProperty("SUCCESS")]
        public bool Success { get; set; }

        [JsonProperty("ERRORMESSAGE")]
        public string ErrorMessage { get; set; }
    }
}
