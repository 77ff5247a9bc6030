/*
 * Results of creating a chat or posting a message. AddChatResult returns the new id and Chat, and
 * AddMessageResult returns the stored Message.
 */
using Belralio.ViewModel;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class AddChatResult: Common.Core.Model.RequestResult
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("CHAT")]
        public Chat Chat { get; set; }
    }

    public class AddMessageResult : Common.Core.Model.RequestResult
    {
        [JsonProperty("MESSAGE")]
        public Message Message { get; set; }
    }
}
