/*
 * Filters incoming notification payloads for the process list and for a process's positions. A
 * payload counts only when its action name matches the view model's keys and it carries a
 * TIMESTAMP newer than the last accepted one. An accepted payload raises the view model's change
 * flag and then broadcasts a message through MessagingCenter. The two high-water marks are static,
 * so they are shared by every view model passed in, whatever its type or document.
 */
using Common.Core;
using Common.Core.Interfaces;
using Common.Core.Tools;
using System;
using Wms.Helpers;
using Wms.Tools;
using Messages = Wms.Tools.Messages;
using Wms.ViewModel;
using Xamarin.Forms;

namespace Wms.Helpers
{
    public class NotificationPayloadWork
    {
        private static DateTime _maxProcessMessageDateTime = DateTime.MinValue; // Poslednje primljeno vreme procesa
        private static DateTime _maxItemMessageDateTime = DateTime.MinValue; // Poslednje primljeno vreme pozicije

        public static void OnIncomingProcessesPayloadExec(NotificationPayload payload, ProcessesViewModel processesViewModel)
        {
            if (processesViewModel == null)
            {
                return;
            }

            // The action must equal the prefix plus the view model's Type, e.g. NewProcessAdded +
            // IN; payloads without TIMESTAMP are ignored.
            if (Text.CompareEx(payload.Action, Actions.NewProcessAdded + processesViewModel.Type) &&
                payload.Payload.TryGetValue("TIMESTAMP", out var tStamp))
            {
                // Ako ima i TIMESTAMP
                var stamp = Convert.ToDateTime(tStamp);
                // Equal or older stamps are dropped, so duplicates and out-of-order deliveries do
                // nothing; a null stamp converts to DateTime.MinValue and is always dropped.
                if (stamp <= _maxProcessMessageDateTime)
                {
                    return;
                }

                _maxProcessMessageDateTime = stamp;
                processesViewModel.ProcessesHasChanges = true;
                MessagingCenter.Send(ApplicationBase.Current, Messages.NewProcessAdded);
            }
        }

        public static void OnIncomingProcessPositionsPayloadExec(NotificationPayload payload, ProcessPositionsTypeViewModel processPositionsTypeViewModel)
        {
            if (processPositionsTypeViewModel == null)
            {
                return;
            }

            // Here the key is prefix, ProcessType and DocumentId, e.g. NewItemAdded + IN + 42, and
            // the item mark is kept apart from the process mark.
            if (Text.CompareEx(payload.Action, Actions.NewItemAdded + processPositionsTypeViewModel.ProcessType + processPositionsTypeViewModel.DocumentId) &&
                payload.Payload.TryGetValue("TIMESTAMP", out var tStamp))
            {
                // Ako ima i TIMESTAMP
                var stamp = Convert.ToDateTime(tStamp);
                if (stamp <= _maxItemMessageDateTime)
                {
                    return;
                }

                _maxItemMessageDateTime = stamp;
                processPositionsTypeViewModel.ItemsHasChanges = true;
                MessagingCenter.Send(ApplicationBase.Current, Messages.NewItemsAdded);
            }
        }
    }
}
