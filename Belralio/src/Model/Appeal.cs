/*
 * Binds an appeal's ID and NAME keys from JSON.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class Appeal
    {
        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }
    }
}
