/*
 * Extends AddMessageResult with the reply to a command: a forwarded message, nested lists of
 * option strings, restrictions, an input placeholder and a message type string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model.Messanger
{
    public class CommandRequestResult : AddMessageResult
    {
        [JsonProperty("FORWARD")]
        public Message Forward { get; set; }

        [JsonProperty("OPTIONS")]
        public List<List<string>> Options { get; set; }

        [JsonProperty("RESTRICTIONS")]
        public string Restrictions { get; set; }

        [JsonProperty("PLACEHOLDER")]
        public string Placeholder { get; set; }

        [JsonProperty("MESSAGETYPE")]
        public string MessageType { get; set; }
    }
}
