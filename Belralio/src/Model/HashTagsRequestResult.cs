/*
 * Hashtag JSON models: HashTagsRequestResult lists HashTag entries under HASHTAGS.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class HashTag : Common.Core.Model.RequestResult
    {
        [JsonProperty("VALUE")]
        public string Value { get; set; }

        /// <summary>
        /// Count is read from the USAGESQT field.
        /// </summary>
        [JsonProperty("USAGESQT")]
        public int Count { get; set; }
    }

    public class HashTagsRequestResult: Common.Core.Model.RequestResult
    {
        [JsonProperty("HASHTAGS")]
        public System.Collections.Generic.List<Belralio.Model.HashTag> HashTags { get; set; }
    }
}
