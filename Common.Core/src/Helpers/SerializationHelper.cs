/*
 * Thin Json.NET wrappers. Deserialize returns null for null or empty text without calling the
 * parser.
 */
using Newtonsoft.Json;

namespace Common.Core.Helpers
{
    public static class SerializationHelper
    {
        public static T Deserialize<T>(string json) where T : class =>
            string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<T>(json);

        public static string Serialize(object value) => JsonConvert.SerializeObject(value);
    }
}
