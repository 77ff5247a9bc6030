/*
 * A tag attached to a hub list. It holds a hashtag name and a channel code and name from the same
 * JSON object.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class ListTag
    {
        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("HASHTAGNAME")]
        public string Hashtag { get; set; }

        [JsonProperty("CHANNELCODE")]
        public string ChannelCode { get; set; }

        [JsonProperty("CHANNELNAME")]
        public string ChannelName { get; set; }        
    }
}
