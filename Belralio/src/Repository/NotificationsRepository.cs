/*
 * Pages notifications for a follower channel through two Execute calls that send the same TIME and
 * upper-cased FOLLOWER payload and differ only in the method name.
 */
using System;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Model;
using Belralio.Model;

namespace Belralio.Repository
{
    public static class NotificationsRepository
    {
        public static Task<NotificationsRequestResult> GetNextNotifications(string channelFollower, DateTime time)
        {
            return WebServiceHelper.Execute<NotificationsRequestResult>(
                "EVENTS.NOTIFICATIONS.GET.NEXT",
                new { TIME = time, FOLLOWER = channelFollower?.ToUpper() }
            );
        }

        public static Task<NotificationsRequestResult> GetPreviousNotifications(string channelFollower, DateTime time)
        {
            // The previous-page method name ends in PREV, not PREVIOUS as in the hub and list
            // repositories.
            return WebServiceHelper.Execute<NotificationsRequestResult>(
                "EVENTS.NOTIFICATIONS.GET.PREV",
                new { TIME = time, FOLLOWER = channelFollower?.ToUpper() }
            );
        }
    }
}
