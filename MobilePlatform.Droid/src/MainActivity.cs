/*
 * Starts the Android side of a Xamarin.Forms app and shapes its push notifications. The activity
 * supplies a new App as the shared application and assigns the toolbar and tab layouts before
 * calling base.OnCreate. It then initializes ZXing scanning and colors the status bar. The
 * application class takes the base notification parameters and adds a color, a default title, an
 * icon and the activity to open. When the notification signal setting is off, it also turns off
 * vibration and the light.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.OS;
using Common.Core;
using Common.Core.Helpers;
using Common.CoreDroid;
using Android.Content;


using ZXing.Mobile;
using Xamarin.Forms.Platform.Android;

namespace MobilePlatform.Droid
{
    [Activity(Label = "Mobility", Icon = "@drawable/Icon", Theme = "@style/MyTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTop
                  , AlwaysRetainTaskState = true, StateNotNeeded = false)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
               Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
               DataScheme = "mobilityapp",
               DataHost = "channel")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
               Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
               DataScheme = "mobilityapp",
               DataHost = "hashtag")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
               Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
               DataScheme = "mobilityapp",
               DataHost = "subscribechannelnf")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
                  Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
                  DataScheme = "mobilityapp",
                  DataHost = "sendmessage")]
    public class MainActivity : MainActivityBase
    {
      

        public override Common.Core.ApplicationBase CreateApplication()
        {
            return new App();
        }

        protected override void OnCreate(Bundle bundle)
        {
            // These layout resources must be assigned before base.OnCreate so they are in place
            // when the Forms activity builds its toolbar and tabs.
            FormsAppCompatActivity.ToolbarResource = MobilePlatform.Droid.Resource.Layout.toolbar;
            FormsAppCompatActivity.TabLayoutResource = MobilePlatform.Droid.Resource.Layout.tabs;

            base.OnCreate(bundle);

            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            // ContextCompat.GetColor returns a packed ARGB int, which is wrapped in a Color for
            // the status bar.
            SetStatusBarColor(new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.colorPrimaryDark)));
        }


    }



    [Application]
    public class MainApplication : MainApplicationBase
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
            : base(handle, transer)
        {
            NotificationSenderId = "YOUR_NOTIFICATION_SENDER_ID";
        }

        public override Common.CoreDroid.NotificationParameters GetNotificationParameters(Common.Core.Interfaces.NotificationPayload notificationPayload)
        {
            var parameters = base.GetNotificationParameters(notificationPayload);
            parameters.Color = this.Resources.GetColor(Resource.Color.colorPrimaryDark);

            // A payload with a null or empty title falls back to the app label.
            if (string.IsNullOrEmpty(parameters.Title))
                parameters.Title = "Mobility";
            parameters.Icon = Resource.Drawable.Notification;
            parameters.ActivityType = typeof(MainActivity);

            
            // With the setting on, the vibrate and light values from the base parameters are kept
            // unchanged.
            if (Settings.SignalAboutNotifications)
            {
                return parameters;
            }
            else
            {
                parameters.Vibrate = false;
                parameters.MakeLight = false;
                
                return parameters;
            }
        }
    }
}
