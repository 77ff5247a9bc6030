using System;
using Android.Content;
using Android.OS;
using Common.Core;
using Common.Core.Interfaces;
using Common.Core.Tools;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Common.CoreDroid
{
    /// <summary>
    /// The apps' launcher activity: starts Forms and the app, registers the platform services, and
    /// hands the incoming intent to the app (a deep link as IncomingUrl, a tapped notification's payload
    /// to OnIncomingPayload).
    /// </summary>
    public abstract class MainActivityBase : FormsAppCompatActivity
    {
        public const string PayloadExtra = "NotificationPayload";

        public abstract ApplicationBase CreateApplication();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Forms.Init(this, bundle);
            PlatformServices.Register();
            LoadApplication(CreateApplication());
            handleIntent(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            handleIntent(intent);
        }

        void handleIntent(Intent intent)
        {
            if (intent == null || ApplicationBase.Current == null)
                return;

            if (intent.Action == Intent.ActionView && intent.Data != null)
            {
                var uri = new Uri(intent.Data.ToString());
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(ApplicationBase.Current, Messages.IncomingUrl, uri));
            }

            var json = intent.GetStringExtra(PayloadExtra);
            if (string.IsNullOrEmpty(json))
                return;
            var payload = JsonConvert.DeserializeObject<NotificationPayload>(json);
            // A tap on the notification is the plain (default) interaction; live pushes come as Opened.
            payload.NotificationInteractionType = NotificationInteractionType.Default;
            Device.BeginInvokeOnMainThread(() => ApplicationBase.Current.OnIncomingPayload(payload));
        }
    }
}
