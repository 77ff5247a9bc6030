/*
 * Reminders from the server, split into ACTIVEREMINDERS to add and DISABLEDREMINDERS to remove.
 * ReminderService skips either list when it is null.
 */
using System.Collections.Generic;
using Common.Core.Model;
using Newtonsoft.Json;

namespace Belralio.Model.Reminders
{
    public class RemindersRequestResult: RequestResult
    {
        [JsonProperty("ACTIVEREMINDERS")]
        public List<Reminder> ActiveReminders { get; set; }

        [JsonProperty("DISABLEDREMINDERS")]
        public List<Reminder> DisabledReminders { get; set; }
    }
}
