using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Common.Core.Interfaces;
using Newtonsoft.Json;

namespace Common.CoreDroid
{
    /// <summary>
    /// What a notification looks like and which activity its tap opens.
    /// </summary>
    public class NotificationParameters
    {
        public Android.Graphics.Color Color { get; set; }

        public string Title { get; set; }

        public int Icon { get; set; }

        public Type ActivityType { get; set; }

        public bool Vibrate { get; set; } = true;

        public bool MakeLight { get; set; } = true;
    }

    /// <summary>
    /// The app's process: receives the OS pushes and posts them as notifications.
    /// </summary>
    public abstract class MainApplicationBase : Application
    {
        protected MainApplicationBase(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        /// <summary>
        /// The sender the push service delivers this app's messages from.
        /// </summary>
        public string NotificationSenderId { get; set; }

        /// <summary>
        /// The title is the payload's TITLE when it has one.
        /// </summary>
        public virtual NotificationParameters GetNotificationParameters(NotificationPayload notificationPayload)
        {
            object title = null;
            notificationPayload.Payload?.TryGetValue("TITLE", out title);
            return new NotificationParameters { Title = title as string };
        }

        /// <summary>
        /// A push arrived: it is posted as a notification whose tap brings its payload to the activity, unless
        /// notifications are switched off in the settings ("receive_notifications").
        /// </summary>
        public void OnPushReceived(NotificationPayload payload)
        {
            if (!Plugin.Settings.CrossSettings.Current.GetValueOrDefault("receive_notifications", true))
                return;
            var parameters = GetNotificationParameters(payload);
            var intent = new Intent(this, parameters.ActivityType);
            intent.PutExtra(MainActivityBase.PayloadExtra, JsonConvert.SerializeObject(payload));
            var builder = new Notification.Builder(this)
                .SetContentTitle(parameters.Title)
                .SetContentText(payload.Message)
                .SetSmallIcon(parameters.Icon)
                .SetColor(parameters.Color.ToArgb())
                .SetAutoCancel(true)
                .SetContentIntent(PendingIntent.GetActivity(this, payload.Id, intent, PendingIntentFlags.UpdateCurrent));
            if (parameters.Vibrate)
                builder.SetVibrate(new long[] { 0, 300 });
            if (parameters.MakeLight)
                builder.SetLights(parameters.Color.ToArgb(), 500, 500);
            NotificationManager.FromContext(this).Notify(payload.Id, builder.Build());
        }
    }
}
