// Stand-in: Android.App.NotificationManager (the device's notification shade: posted notifications are kept in
// order and announced, so the device can show them and tap one).
namespace Android.App
{
    using System;
    using System.Collections.Generic;
    using Android.Content;

    public class NotificationManager
    {
        private static readonly NotificationManager instance = new NotificationManager();
        private static readonly List<Notification> posted = new List<Notification>();

        private NotificationManager()
        {
        }

        /// <summary>Stand-in: raised after a notification is posted.</summary>
        public static event EventHandler<Notification> NotificationPosted;

        /// <summary>Stand-in: the notifications showing, oldest first.</summary>
        public static IReadOnlyList<Notification> Posted
        {
            get
            {
                lock (posted)
                {
                    return posted.ToArray();
                }
            }
        }

        public static NotificationManager FromContext(Context context)
        {
            return instance;
        }

        /// <summary>Shows the notification; one posted earlier under the same id is replaced.</summary>
        public void Notify(int id, Notification notification)
        {
            notification.Id = id;
            lock (posted)
            {
                posted.RemoveAll(n => n.Id == id);
                posted.Add(notification);
            }

            NotificationPosted?.Invoke(this, notification);
        }

        internal static void Remove(Notification notification)
        {
            lock (posted)
            {
                posted.Remove(notification);
            }
        }
    }
}
