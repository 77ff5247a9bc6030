/*
 * Typed app settings layered over the AppSettings store inherited from
 * Common.Core.Helpers.Settings: a general string, the HasSetReminder flag and the chosen calendar
 * id, each read with a default when absent. It also keeps one entry per reminder, keyed
 * reminder_{id}, that maps a reminder id to a calendar event id for ReminderService.
 */
using Belralio.ViewModel;

namespace Belralio.Helpers
{
    public class Settings: Common.Core.Helpers.Settings
    {
        #region Constant Fields
        private const string SettingsKey = "settings_key";
        private static readonly string SettingsDefault = string.Empty;

        /// <summary>
        /// HasReminderAsync checks the calendar only once this flag is true. It stays false until a
        /// reminder is added or removed.
        /// </summary>
        private const string HasSetReminderKey = "set_a_reminder";
        private static readonly bool HasSetReminderDefault = false;

        private const string EvolveCalendarIdKey = "belralio_calendar";
        private static readonly string EvolveCalendarIdDefault = "Belralio";
        #endregion

        public static string GeneralSettings
        {
            get => AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            set => AppSettings.AddOrUpdateValue(SettingsKey, value);
        }

        public static bool HasSetReminder
        {
            get => AppSettings.GetValueOrDefault(HasSetReminderKey, HasSetReminderDefault);
            set => AppSettings.AddOrUpdateValue(HasSetReminderKey, value);
        }

        public static string BelralioCalendarId
        {
            get => AppSettings.GetValueOrDefault(EvolveCalendarIdKey, EvolveCalendarIdDefault);
            set => AppSettings.AddOrUpdateValue(EvolveCalendarIdKey, value);
        }

        public static void SaveReminderId(string id, string calId)
        {
            var key = GetReminderId(id);
            AppSettings.AddOrUpdateValue(key, calId);
        }

        /// <summary>
        /// Builds the storage key, not a stored value; for example, id 42 gives reminder_42.
        /// </summary>
        public static string GetReminderId(string id)
        {
            return $"reminder_{id}";
        }

        public static string GetEventId(string id)
        {
            var key = GetReminderId(id);
            // Returns an empty string when nothing was saved for this id.
            return AppSettings.GetValueOrDefault(key, string.Empty);
        }

        public static void RemoveReminderId(string id)
        {
            var key = GetReminderId(id);
            AppSettings.Remove(key);
        }
    }
}
