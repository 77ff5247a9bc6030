// Stand-in: Plugin.Calendars (the device's calendars, kept in DeviceSeam and shown on the device).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Calendars.Abstractions;
using Stubs;

namespace Plugin.Calendars.Abstractions
{
    public class Calendar
    {
        public string Name { get; set; }
        public string Color { get; set; }
        public string ExternalID { get; set; }
        public bool CanEditEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool AllDay { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
        public string ExternalID { get; set; }

        public List<CalendarEventReminder> Reminders { get; } = new List<CalendarEventReminder>();
    }

    public enum CalendarReminderMethod
    {
        Default,
        Alert,
        Email,
        Sms,
    }

    public class CalendarEventReminder
    {
        public CalendarReminderMethod Method { get; set; }
        public TimeSpan TimeBefore { get; set; }
    }

    public interface ICalendars
    {
        Task<IEnumerable<Calendar>> GetCalendarsAsync();
        Task<Calendar> GetCalendarByIdAsync(string externalId);
        Task AddOrUpdateCalendarAsync(Calendar calendar);
        Task<CalendarEvent> GetEventByIdAsync(string externalId);
        Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent);
        Task AddEventReminderAsync(CalendarEvent calendarEvent, CalendarEventReminder reminder);
        Task DeleteEventAsync(Calendar calendar, CalendarEvent calendarEvent);
    }
}

namespace Plugin.Calendars
{
    public static class CrossCalendars
    {
        public static ICalendars Current { get; } = new DeviceCalendars();

        class DeviceCalendars : ICalendars
        {
            static readonly object gate = new object();

            public Task<IEnumerable<Calendar>> GetCalendarsAsync()
            {
                lock (gate)
                {
                    return Task.FromResult<IEnumerable<Calendar>>(DeviceSeam.Calendars.ToList());
                }
            }

            public Task<Calendar> GetCalendarByIdAsync(string externalId)
            {
                lock (gate)
                {
                    return Task.FromResult(DeviceSeam.Calendars.FirstOrDefault(c => c.ExternalID == externalId));
                }
            }

            /// <summary>A new calendar gets its ExternalID here and is editable.</summary>
            public Task AddOrUpdateCalendarAsync(Calendar calendar)
            {
                lock (gate)
                {
                    if (string.IsNullOrEmpty(calendar.ExternalID))
                    {
                        calendar.ExternalID = Guid.NewGuid().ToString();
                        calendar.CanEditEvents = true;
                    }
                    if (!DeviceSeam.Calendars.Contains(calendar))
                        DeviceSeam.Calendars.Add(calendar);
                }
                Show("Calendar " + calendar.Name);
                return Task.CompletedTask;
            }

            public Task<CalendarEvent> GetEventByIdAsync(string externalId)
            {
                lock (gate)
                {
                    return Task.FromResult(DeviceSeam.CalendarEvents.FirstOrDefault(e => e.ExternalID == externalId));
                }
            }

            /// <summary>
            /// The calendar is only checked for null. Every event goes into one shared list,
            /// whatever calendar is passed, and neither the calendar's existence nor CanEditEvents
            /// is checked. Plugin.Calendars, by contrast, throws when the calendar is missing or
            /// cannot be edited.
            /// </summary>
            public Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent)
            {
                if (calendar == null || calendarEvent == null)
                    throw new ArgumentNullException(calendar == null ? nameof(calendar) : nameof(calendarEvent));
                lock (gate)
                {
                    if (string.IsNullOrEmpty(calendarEvent.ExternalID))
                        calendarEvent.ExternalID = Guid.NewGuid().ToString();
                    if (!DeviceSeam.CalendarEvents.Contains(calendarEvent))
                        DeviceSeam.CalendarEvents.Add(calendarEvent);
                }
                Show($"Event {calendarEvent.Name} {calendarEvent.Start:g}");
                return Task.CompletedTask;
            }

            public Task AddEventReminderAsync(CalendarEvent calendarEvent, CalendarEventReminder reminder)
            {
                if (calendarEvent == null)
                    throw new ArgumentNullException(nameof(calendarEvent));
                lock (gate)
                {
                    calendarEvent.Reminders.Add(reminder);
                }
                Show($"Reminder {calendarEvent.Name} {reminder.TimeBefore} before ({reminder.Method})");
                return Task.CompletedTask;
            }

            public Task DeleteEventAsync(Calendar calendar, CalendarEvent calendarEvent)
            {
                if (calendarEvent == null)
                    throw new ArgumentNullException(nameof(calendarEvent));
                lock (gate)
                {
                    DeviceSeam.CalendarEvents.Remove(calendarEvent);
                }
                Show("Deleted event " + calendarEvent.Name);
                return Task.CompletedTask;
            }

            static void Show(string text)
            {
                DeviceSeam.Show(new DeviceRequest { Kind = DeviceRequestKind.Calendar, Text = text });
            }
        }
    }
}
