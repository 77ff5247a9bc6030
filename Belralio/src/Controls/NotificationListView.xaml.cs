/*
 * A ListView of Notification items that turns a tapped or messaged notification into an
 * "OpenHubAction" message carrying a hub id, and loads older items when the last row appears.
 * SubscribeMessages sends "OpenNotification" messages through the same handler as a tap, and
 * UnsubscribeMessages removes that subscription. The selection is cleared on every return path, so
 * the same row can be picked again. A shared timestamp throttles paging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Core;
using Common.Core.Converters;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Belralio.Model;
using Belralio.ViewModel;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Belralio.Controls
{
    public partial class NotificationListView : ListView
    {
        /// <summary>
        /// Key in the payload dictionary whose value is the hub id to open.
        /// </summary>
        private readonly string _hubIdParameterName = "HUBID";

        /// <summary>
        /// RetainElement keeps one cell per item instead of recycling cells.
        /// </summary>
        public NotificationListView() : base(ListViewCachingStrategy.RetainElement)
        {
            InitializeComponent();
        }

        public void SubscribeMessages()
        {
            // The message sender is the Notification itself, wrapped as selection args so it
            // follows the tap path.
            MessagingCenter.Subscribe<Notification>(this, "OpenNotification", sender =>
            {
                notificationListOnItemSelected(sender, new SelectedItemChangedEventArgs(sender));
            });
        }

        public void UnsubscribeMessages()
        {
            MessagingCenter.Unsubscribe<Notification>(this, "OpenNotification");
        }


        private void notificationListOnItemSelected(object sender, SelectedItemChangedEventArgs arguments)
        {
            var selectedNotification = arguments.SelectedItem as Notification;
            if (selectedNotification == null)
            {
                SelectedItem = null;
                return;
            }

            object payloadObject;
            // Parameters holds a serialized dictionary, and only its "Payload" entry is used.
            var temp = SerializationHelper.Deserialize<Dictionary<string, object>>(selectedNotification.Parameters);
            if (temp.TryGetValue("Payload", out payloadObject))
            {
                var notification = payloadObject as NotificationPayload;
                // A NotificationPayload's Payload is cast directly; any other value is
                // round-tripped through JSON into a dictionary, so a null entry yields null.
                var payload = (Dictionary<string, object>)notification?.Payload ?? JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(payloadObject), new JsonDateTimeConverter());
                if (payload == null)
                {
                    SelectedItem = null;
                    return;
                }
                if (payload.ContainsKey(_hubIdParameterName))
                {
                    // Convert.ToString maps a null value to an empty string, so null and empty ids
                    // both stop here.
                    var id = Convert.ToString(payload[_hubIdParameterName]);
                    if (string.IsNullOrEmpty(id))
                    {
                        SelectedItem = null;
                        return;
                    }
                    MessagingCenter.Send(ApplicationBase.Current, "OpenHubAction", id);
                }
            }
            SelectedItem = null;
        }

        private DateTime _lastDateTimeOnLoading = DateTime.Now;
        private void notificationAppearing(object sender, ItemVisibilityEventArgs itemVisibilityEventArgs)
        {
            var collection = ItemsSource as IList;
            if (collection != null)
            {
                // Throttle: after a load at t=0, the last row appearing at t=2 is ignored and at
                // t=4 triggers a load.
                if ((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3)
                {
                    if (itemVisibilityEventArgs.Item == collection[collection.Count - 1])
                    {
                        var viewModel = BindingContext as TimelineViewModelBase<Notification>;

                        if (viewModel == null)
                        {
                            return;
                        }
                        if (viewModel.LoadPreviousElementsCommand.CanExecute(null))
                        {
                            // The timestamp is set before the load, so the load itself falls
                            // inside the throttle window.
                            _lastDateTimeOnLoading = DateTime.Now;
                            BatchBegin();
                            viewModel.LoadPreviousElementsCommand.Execute(null);
                            BatchCommit();

                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                // On iOS the list scrolls back to the row that triggered the load.
                                ScrollTo(itemVisibilityEventArgs.Item, ScrollToPosition.End, false);
                            }
                        }
                    }
                }
            }
        }
    }
}
