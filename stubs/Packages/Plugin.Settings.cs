// Stand-in: Plugin.Settings (preferences kept in a JSON file of the device, DeviceSeam.SettingsPath).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using Stubs;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Plugin.Settings gives these methods an optional file name and also has Clear and further
    /// overloads; none of these exist in this stub.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        long GetValueOrDefault(string key, long defaultValue);
        double GetValueOrDefault(string key, double defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        Guid GetValueOrDefault(string key, Guid defaultValue);

        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, long value);
        bool AddOrUpdateValue(string key, double value);
        bool AddOrUpdateValue(string key, DateTime value);
        bool AddOrUpdateValue(string key, Guid value);

        void Remove(string key);
        bool Contains(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        /// <summary>Every value is kept as invariant text; the file is read when the path changes and written on each change.</summary>
        class FileSettings : ISettings
        {
            readonly object gate = new object();
            Dictionary<string, string> values;
            string loadedPath;

            public string GetValueOrDefault(string key, string defaultValue) => Get(key, out var s) ? s : defaultValue;
            public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, out var s) && bool.TryParse(s, out var v) ? v : defaultValue;
            public int GetValueOrDefault(string key, int defaultValue) => Get(key, out var s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
            public long GetValueOrDefault(string key, long defaultValue) => Get(key, out var s) && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
            public double GetValueOrDefault(string key, double defaultValue) => Get(key, out var s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
            public DateTime GetValueOrDefault(string key, DateTime defaultValue) => Get(key, out var s) && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var v) ? v : defaultValue;
            public Guid GetValueOrDefault(string key, Guid defaultValue) => Get(key, out var s) && Guid.TryParse(s, out var v) ? v : defaultValue;

            public bool AddOrUpdateValue(string key, string value) => Set(key, value);
            public bool AddOrUpdateValue(string key, bool value) => Set(key, value.ToString());
            public bool AddOrUpdateValue(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
            public bool AddOrUpdateValue(string key, long value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
            public bool AddOrUpdateValue(string key, double value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
            public bool AddOrUpdateValue(string key, DateTime value) => Set(key, value.ToString("O", CultureInfo.InvariantCulture));
            public bool AddOrUpdateValue(string key, Guid value) => Set(key, value.ToString());

            public void Remove(string key)
            {
                lock (gate)
                {
                    if (Load().Remove(key))
                        Save();
                }
            }

            public bool Contains(string key)
            {
                lock (gate)
                {
                    return Load().ContainsKey(key);
                }
            }

            bool Get(string key, out string value)
            {
                lock (gate)
                {
                    return Load().TryGetValue(key, out value);
                }
            }

            bool Set(string key, string value)
            {
                lock (gate)
                {
                    var all = Load();
                    if (all.TryGetValue(key, out var old) && old == value)
                        return false;
                    all[key] = value;
                    Save();
                    return true;
                }
            }

            Dictionary<string, string> Load()
            {
                var path = DeviceSeam.SettingsPath;
                // The file is read only when nothing is loaded yet or SettingsPath has changed, so
                // later edits to the file by anything else are not seen until the path changes.
                if (values == null || loadedPath != path)
                {
                    loadedPath = path;
                    values = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                }
                return values;
            }

            void Save()
            {
                // Written beside and then moved over the old file, so that a program ending mid-write never leaves half a file.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(loadedPath)));
                File.WriteAllText(loadedPath + ".new", JsonConvert.SerializeObject(values, Formatting.Indented));
                if (File.Exists(loadedPath))
                    File.Replace(loadedPath + ".new", loadedPath, null);
                else
                    File.Move(loadedPath + ".new", loadedPath);
            }
        }
    }
}
