/*
 * Fetches all reminders with one Execute call and an empty payload; the class is not static but
 * holds only a static method.
 */
using System.Threading.Tasks;
using Common.Core;
using Belralio.Model;
using Belralio.Model.Reminders;

namespace Belralio.Repository
{
    public class RemindersRepository
    {
        public static Task<RemindersRequestResult> GetReminders()
        {
            return WebServiceHelper.Execute<RemindersRequestResult>(
                "REMINDERS.RETRIEVEALL",
                new { }
            );
        }
    }
}
