// Stand-in: the phone — starts an app the way Android does: the head's [Application] class, then its launcher
// activity; links and pushes arrive through the Android side.
namespace Device
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Android.App;
    using Android.Content.PM;
    using Android.Content;
    using Android.Runtime;
    using Common.Core;
    using Common.Core.Interfaces;
    using Common.CoreDroid;
    using Newtonsoft.Json;

    public static partial class Program
    {
        static partial void Wire()
        {
            Launchers["mobility"] = () => AndroidStart.Launch(Assembly.Load("MobilePlatform.Droid"));
            Launchers["belralio"] = () => AndroidStart.Launch(typeof(BelralioActivity).Assembly);
            Attach = AndroidStart.Attach;
        }
    }

    public static class AndroidStart
    {
        /// <summary>
        /// Creates the head's application and starts its launcher activity, whose OnCreate loads and starts
        /// the Forms app; returns null because the app is already started.
        /// </summary>
        public static Xamarin.Forms.Application Launch(Assembly head)
        {
            // A fresh start: the previous app's activities are gone.
            while (Activity.Top != null)
                Activity.Top.Finish();
            var types = head.GetTypes();
            var applicationType = types.First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var application = (Android.App.Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            var launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            application.StartActivity(new Intent(application, launcher));
            return null;
        }

        /// <summary>
        /// A link opens through the activities' intent filters; an OS push reaches the application, which
        /// posts it as a notification; posted notifications show as notices.
        /// </summary>
        public static void Attach(Phone phone)
        {
            phone.OnOpenLink = url => Android.App.Application.Context.StartActivity(
                new Intent().SetAction(Intent.ActionView).SetData(Android.Net.Uri.Parse(url)));
            phone.OnPush = json =>
            {
                var push = JsonConvert.DeserializeObject<IncomingPushNotificationEventArgs>(json);
                var payload = JsonConvert.DeserializeObject<NotificationPayload>(JsonConvert.SerializeObject(push.Payload));
                payload.Message = push.Message;
                ((MainApplicationBase)Android.App.Application.Context).OnPushReceived(payload);
            };
            NotificationManager.NotificationPosted += (sender, notification) =>
                phone.Notice($"notification: {notification.ContentTitle} — {notification.ContentText}");
            Android.Media.ToneGenerator.TonePlayed += (sender, tone) => phone.Notice("beep");
        }
    }

    public partial class Phone
    {
        /// <summary>
        /// Taps the newest posted notification whose title or text holds the text.
        /// </summary>
        public string TapNotification(string text)
        {
            var notification = NotificationManager.Posted.Reverse()
                .First(n => (n.ContentTitle + " " + n.ContentText).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            platform.Invoke(() => { notification.Tap(); return 0; });
            return Screen();
        }
    }

    /// <summary>
    /// Belralio has no Android head of its own; the phone starts it through the same base activity.
    /// </summary>
    [Activity(Label = "Belralio", MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault }, DataScheme = "mobilityapp")]
    public class BelralioActivity : MainActivityBase
    {
        public override ApplicationBase CreateApplication() =>
            (ApplicationBase)Activator.CreateInstance(Type.GetType("Belralio.App, Belralio", true));
    }

    [Application]
    public class BelralioApplication : MainApplicationBase
    {
        public BelralioApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        /// <summary>A tapped notification opens the Belralio activity.</summary>
        public override NotificationParameters GetNotificationParameters(NotificationPayload notificationPayload)
        {
            var parameters = base.GetNotificationParameters(notificationPayload);
            parameters.Title = parameters.Title ?? "Belralio";
            parameters.ActivityType = typeof(BelralioActivity);
            return parameters;
        }
    }
}
