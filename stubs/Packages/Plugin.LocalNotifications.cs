// Stand-in: Plugin.LocalNotifications (notifications of the device).
using Plugin.LocalNotifications.Abstractions;
using Stubs;

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        void Cancel(int id);
    }
}

namespace Plugin.LocalNotifications
{
    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new DeviceNotifications();

        class DeviceNotifications : ILocalNotifications
        {
            /// <summary>
            /// Only records and shows the id, while Plugin.LocalNotifications removes the
            /// notification.
            /// </summary>
            public void Cancel(int id)
            {
                DeviceSeam.Show(new DeviceRequest { Kind = DeviceRequestKind.NotificationCancelled, Text = id.ToString() });
            }
        }
    }
}
