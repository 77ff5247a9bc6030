using Newtonsoft.Json;

namespace Common.Core.Model
{
    /// <summary>
    /// An attachment file fetched for opening (server method GETATTACHMENT); only
    /// AttachmentHelper.Open consumes it.
    /// </summary>
    public class AttachmentTempFile : RequestResult
    {
        [JsonProperty("FILENAME")]
        public string FileName { get; set; }

        [JsonProperty("FILEEXT")]
        public string FileExt { get; set; }

        [JsonProperty("URL")]
        public string Url { get; set; }

        /// <summary>
        /// The file's content (sent as base64).
        /// </summary>
        [JsonProperty("DATA")]
        public byte[] Data { get; set; }
    }
}
