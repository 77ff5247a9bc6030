// Stand-in: Android.App.Notification and its Builder (what a posted notification shows and what a tap starts).
namespace Android.App
{
    using Android.Content;

    public class Notification
    {
        /// <summary>
        /// The constructor is private, so only the Builder makes one, whereas Android's
        /// Notification also has a public constructor.
        /// </summary>
        private Notification()
        {
        }

        /// <summary>Stand-in: the id it was posted under (NotificationManager.Notify).</summary>
        public int Id { get; internal set; }

        public string ContentTitle { get; private set; }

        public string ContentText { get; private set; }

        public int Icon { get; private set; }

        public int Color { get; private set; }

        public bool AutoCancel { get; private set; }

        public long[] Vibrate { get; private set; }

        public int LedARGB { get; private set; }

        public int LedOnMS { get; private set; }

        public int LedOffMS { get; private set; }

        public PendingIntent ContentIntent { get; private set; }

        /// <summary>Stand-in: the user taps the notification: an auto-cancel one goes away, then its intent is sent.</summary>
        public void Tap()
        {
            if (AutoCancel)
            {
                NotificationManager.Remove(this);
            }

            ContentIntent?.Send();
        }

        public class Builder
        {
            private readonly Notification notification = new Notification();

            /// <summary>
            /// The context is ignored here, whereas Android's builder keeps it.
            /// </summary>
            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.ContentText = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.Icon = icon;
                return this;
            }

            public Builder SetColor(int argb)
            {
                notification.Color = argb;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetVibrate(long[] pattern)
            {
                notification.Vibrate = pattern;
                return this;
            }

            public Builder SetLights(int argb, int onMs, int offMs)
            {
                notification.LedARGB = argb;
                notification.LedOnMS = onMs;
                notification.LedOffMS = offMs;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Notification Build()
            {
                return notification;
            }
        }
    }
}
