/*
 * Result of setting an avatar, returning the new IMAGECODE.
 */
using Common.Core.Model;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class SetAvatarRequestResult : RequestResult
    {
        [JsonProperty("IMAGECODE")]
        public string ImageCode { get; set; }
    }
}
