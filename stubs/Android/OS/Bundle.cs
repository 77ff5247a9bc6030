// Stand-in: Android.OS.Bundle (saved state and intent extras, string values only).
namespace Android.OS
{
    using System.Collections.Generic;

    /// <summary>
    /// Holds only strings, unlike Android's Bundle, which stores many value types.
    /// </summary>
    public class Bundle
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void PutString(string key, string value)
        {
            values[key] = value;
        }

        public string GetString(string key)
        {
            return values.TryGetValue(key, out var value) ? value : null;
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public ICollection<string> KeySet()
        {
            return values.Keys;
        }
    }
}
