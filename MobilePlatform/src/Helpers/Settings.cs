using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace MobilePlatform.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Returned when the key has never been written.
        /// </summary>
        private static readonly string SettingsDefault = string.Empty;

        private const string SettingsKey = "settings_key";

        /// <summary>
        /// Resolved on every access rather than cached, so each read or write goes to the current
        /// platform settings store.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        public static string GeneralSettings
        {
            get
            {
                return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            }

            set
            {
                // Overwrites any earlier value under the same key; there is a single stored
                // general setting.
                AppSettings.AddOrUpdateValue(SettingsKey, value);
            }
        }
    }
}
