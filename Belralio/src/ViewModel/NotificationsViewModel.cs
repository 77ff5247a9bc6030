/*
 * Fetches the current channel's notifications around a given time from the notifications
 * repository. LoadPrevious pages back and decides whether older items remain. LoadNext fetches
 * newer ones and leaves HasMoreData as it is. A null list from the server becomes an empty one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;

namespace Belralio.ViewModel
{
    /// <summary>
    /// Notifications of the current channel, newest first.
    /// </summary>
    public class NotificationsViewModel : TimelineViewModelBase<Notification>
    {
        public NotificationsViewModel()
        {
            Title = BelralioResources.Notifications;
        }

        protected override async Task<IEnumerable<Notification>> LoadPrevious(DateTime dateTime)
        {
            var result = await NotificationsRepository.GetPreviousNotifications(Settings.CurrentChannelCode, dateTime);
            // With no list, HasMoreData keeps its earlier value.
            if (result.Notifications != null)
                HasMoreData = result.PageSize == 0 || result.PageSize == result.Notifications.Count;
            return result.Notifications ?? new List<Notification>();
        }

        protected override async Task<IEnumerable<Notification>> LoadNext(DateTime dateTime)
        {
            var result = await NotificationsRepository.GetNextNotifications(Settings.CurrentChannelCode, dateTime);
            return result.Notifications ?? new List<Notification>();
        }
    }
}
