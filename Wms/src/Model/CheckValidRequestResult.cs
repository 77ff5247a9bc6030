/*
 * Request result extended with a REREAD flag read from JSON.
 */
using Common.Core.Model;
using Newtonsoft.Json;

namespace Wms.Model
{
    public class CheckValidRequestResult : RequestResult
    {
		[JsonProperty("REREAD")]
		public bool ReRead { get; set; }
    }
}
