// Stand-in: Android.App.PendingIntent (an intent kept to be started later, e.g. when a notification is tapped).
namespace Android.App
{
    using Android.Content;

    public sealed class PendingIntent
    {
        private readonly Context context;
        private readonly Intent intent;

        private PendingIntent(Context context, Intent intent)
        {
            this.context = context;
            this.intent = intent;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent);
        }

        public void Send()
        {
            context.StartActivity(intent);
        }
    }
}
