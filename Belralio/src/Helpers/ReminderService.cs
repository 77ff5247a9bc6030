/*
 * Mirrors server-side reminders into a device calendar through the Plugin.Calendars and
 * Plugin.Permissions cross-platform APIs. SyncReminders fetches reminders from
 * RemindersRepository. It adds active ones through the Reminder overload of AddReminderAsync,
 * which builds a CalendarEvent and an alert, and deletes disabled ones through
 * RemoveReminderAsync. Each public add, remove or lookup first passes
 * CheckPermissionsGetCalendarAsync, which asks for calendar permission and makes sure a target
 * calendar exists via GetOrCreateBelralioCalendarAsync. The link from a reminder id to its
 * calendar event is kept in Settings under a per-id key, and Settings.HasSetReminder gates
 * HasReminderAsync. Exceptions from calendar calls inside try blocks are swallowed and reported as
 * false.
 */
using System;
using System.Threading.Tasks;
using Common.Core.Helpers;
using Belralio.Repository;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Calendar = Plugin.Calendars.Abstractions.Calendar;

namespace Belralio.Helpers
{
    public static class ReminderService
    {
        public static async Task SyncReminders()
        {
            // A failed fetch leaves the device calendar untouched; nothing is retried or reported.
            var remindersResult = await RemindersRepository.GetReminders();

            if (remindersResult.Success)
            {
                if (remindersResult.ActiveReminders != null)
                {
                    // Reminders are added one at a time and the bool result of each add is
                    // ignored, so one failed reminder does not stop the rest.
                    foreach (var reminder in remindersResult.ActiveReminders)
                    {
                        await AddReminderAsync(reminder);
                    }
                }
                if (remindersResult.DisabledReminders != null)
                {
                    foreach (var reminder in remindersResult.DisabledReminders)
                    {
                        // Disabled reminders are removed by their numeric id turned into the same
                        // string key that AddReminderAsync saved them under.
                        await RemoveReminderAsync(reminder.Id.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Converts a server reminder into a calendar event plus an alert, then delegates to the
        /// string-keyed overload. A null reminder or an id of 0 is rejected with false before any
        /// permission prompt.
        /// </summary>
        public static async Task<bool> AddReminderAsync(Model.Reminder reminder)
        {
            if (reminder == null || reminder.Id == 0)
            {
                return false;
            }

            var id = reminder.Id;
            var calEvent = new CalendarEvent
            {
                Name = reminder.Name,
                Description = reminder.Description,
                AllDay = reminder.AllDay,
                Start = reminder.Start,
                End = reminder.End,
                Location = reminder.Location
            };

            CalendarReminderMethod reminderMethod;

            // MethodId maps 1 to Alert, 2 to Email and 3 to Sms. Any other value, including 0,
            // uses the platform default method.
            switch (reminder.MethodId)
            {
                case 1:
                    reminderMethod = CalendarReminderMethod.Alert;
                    break;
                case 2:
                    reminderMethod = CalendarReminderMethod.Email;
                    break;
                case 3:
                    reminderMethod = CalendarReminderMethod.Sms;
                    break;
                default:
                    reminderMethod = CalendarReminderMethod.Default;
                    break;
            }

            // A zero lead time becomes 20 minutes and is written back onto the passed reminder
            // object. For example, MinutesBefore 0 yields a TimeBefore of 00:20:00, while 45 stays
            // 45 minutes.
            if (reminder.MinutesBefore == 0)
            {
                reminder.MinutesBefore = 20;
            }

            var calEventReminder = new CalendarEventReminder
            {
                Method = reminderMethod,
                TimeBefore = TimeSpan.FromMinutes(reminder.MinutesBefore)
            };

            // The reminder object passed here is never null, so the overload always replaces any
            // event saved earlier for this id.
            return await AddReminderAsync(id.ToString(), calEvent, calEventReminder);
        }

        /// <summary>
        /// Answers whether the calendar still holds the event saved for this id. It returns false
        /// without touching the calendar if no reminder was ever set, and it passes false for
        /// alert.
        /// </summary>
        public static async Task<bool> HasReminderAsync(string id)
        {
            if (!Settings.HasSetReminder)
            {
                return false;
            }

            if (!await CheckPermissionsGetCalendarAsync(false))
            {
                return false;
            }

            // An empty string means no event was saved for this id.
            var eventId = Settings.GetEventId(id);
            if (string.IsNullOrWhiteSpace(eventId))
            {
                return false;
            }

            try
            {
                return await CrossCalendars.Current.GetEventByIdAsync(eventId) != null;
            }
            catch (Exception ex)
            {
                // A failed lookup drops the stored mapping, so later checks for this id stop at
                // the empty event id test.
                Settings.RemoveReminderId(id);
            }

            return false;
        }

        /// <summary>
        /// Writes calEvent into the app calendar and, when a reminder is given, attaches it. It
        /// then records calEvent.ExternalID under the id key and sets HasSetReminder.
        /// </summary>
        public static async Task<bool> AddReminderAsync(
            string id, 
            CalendarEvent calEvent, 
            CalendarEventReminder reminder = null)
        {
            if (!await CheckPermissionsGetCalendarAsync())
            {
                return false;
            }

            try
            {
                // CheckPermissionsGetCalendarAsync has already resolved the calendar, so this
                // second call normally returns it through the saved id.
                var calendar = await GetOrCreateBelralioCalendarAsync();
                await CrossCalendars.Current.AddOrUpdateEventAsync(calendar, calEvent);
                if (reminder != null)
                {
                    // The old event for this id must be deleted before SaveReminderId runs,
                    // because afterwards the key would point to the new event. The result of the
                    // removal is ignored, so a missing old event does not stop the add.
                    await RemoveReminderAsync(id);
                    await CrossCalendars.Current.AddEventReminderAsync(calEvent, reminder);
                }
                // Any exception before this point returns false without saving the new event id.
                Settings.SaveReminderId(id, calEvent.ExternalID);
                Settings.HasSetReminder = true;
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the calendar event saved for this id and forgets the mapping. Any exception from
        /// the lookup or the delete returns false and keeps the mapping.
        /// </summary>
        public static async Task<bool> RemoveReminderAsync(string id)
        {
            if (!await CheckPermissionsGetCalendarAsync())
            {
                return false;
            }

            try
            {
                var calendar = await GetOrCreateBelralioCalendarAsync();

                var eventId = Settings.GetEventId(id);
                var calEvent = await CrossCalendars.Current.GetEventByIdAsync(eventId);

                await CrossCalendars.Current.DeleteEventAsync(calendar, calEvent);
                Settings.RemoveReminderId(id);
                Settings.HasSetReminder = true;
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ensures calendar permission, asking the user if it is not already granted, and checks
        /// that a target calendar can be found or created. A denied request, or a result with no
        /// entry for Calendar, gives false. The calendar step may create and save a new calendar as
        /// a side effect.
        /// </summary>
        private static async Task<bool> CheckPermissionsGetCalendarAsync(bool alert = true)
        {
            //Check Permissions
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Calendar) != PermissionStatus.Granted)
            {
                var result =
                    await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Calendar });
                if (!result.ContainsKey(Permission.Calendar) || result[Permission.Calendar] != PermissionStatus.Granted)
                {
                    return false;
                }
            }

            //Get Calendar to Add To
            var belralioCalendar = await GetOrCreateBelralioCalendarAsync();
            if (belralioCalendar == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the saved calendar id first; on Android takes the first editable calendar,
        /// elsewhere an editable one named Belralio, otherwise creates one. Returns null if creation
        /// fails.
        /// </summary>
        private static async Task<Calendar> GetOrCreateBelralioCalendarAsync()
        {
            //Does Belralio calender exist
            var belralioCalendarId = Settings.BelralioCalendarId;
            // The setting defaults to "Belralio", so the first lookup uses that string as an id.
            if (!string.IsNullOrWhiteSpace(belralioCalendarId))
            {
                // A stale or unknown saved id either throws or returns null; in both cases the
                // search continues below.
                try
                {
                    var calendar = await CrossCalendars.Current.GetCalendarByIdAsync(belralioCalendarId);
                    if (calendar != null)
                    {
                        return calendar;
                    }
                }
                catch (Exception ex)
                {
                }
            }

            // On Android any editable calendar is used whatever its name, and its id is saved so
            // later calls take the saved-id path above.
            if (Device.OS == TargetPlatform.Android)
            {
                try
                {
                    foreach (var calendar in await CrossCalendars.Current.GetCalendarsAsync())
                    {
                        if (calendar.CanEditEvents)
                        {
                            Settings.BelralioCalendarId = calendar.ExternalID;
                            return calendar;
                        }
                    }
                }
                catch (Exception x1)
                {
                }
            }
            else
            {
                try
                {
                    // Other platforms reuse only an editable calendar named exactly Belralio.
                    foreach (var calendar in await CrossCalendars.Current.GetCalendarsAsync())
                    {
                        if (calendar.CanEditEvents &&
                            calendar.Name == "Belralio")
                        {
                            Settings.BelralioCalendarId = calendar.ExternalID;
                            return calendar;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }

            //No suitable calendar found, so we create it
            var belralioCalendar = new Calendar()
            {
                Color = "#326DA8",
                Name = "Belralio"
            };

            // The ExternalID read after AddOrUpdateCalendarAsync is saved as the calendar id. If
            // creation throws, null is returned and callers report false.
            try
            {
                await CrossCalendars.Current.AddOrUpdateCalendarAsync(belralioCalendar);
                Settings.BelralioCalendarId = belralioCalendar.ExternalID;
                return belralioCalendar;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
    }
}
