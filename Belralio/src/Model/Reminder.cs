/*
 * A reminder as ReminderService reads it. Without JsonProperty attributes, JSON is matched by
 * property name.
 */
using System;

namespace Belralio.Model
{
    public class Reminder
    {
        public int Id { get; set; }

        public string Name { get; set; }        

        public string Description { get; set; }

        public bool AllDay { get; set; }

        public DateTime End { get; set; }

        public DateTime Start { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// ReminderService maps 1, 2 and 3 to alert, email and SMS, and treats a MinutesBefore of 0
        /// as 20.
        /// </summary>
        public int MethodId { get; set; }

        public int MinutesBefore { get; set; }
    }
}
