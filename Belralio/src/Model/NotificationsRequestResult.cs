/*
 * One page of notifications from NOTIFICATIONS, with the PAGESIZE value returned alongside it.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class NotificationsRequestResult : Common.Core.Model.RequestResult
    {
        [JsonProperty("NOTIFICATIONS")]
        public System.Collections.Generic.List<Belralio.Model.Notification> Notifications { get; set; }

        [JsonProperty("PAGESIZE")]
        public int PageSize { get; set; }
    }
}
