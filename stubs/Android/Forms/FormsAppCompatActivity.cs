// Stand-in: Xamarin.Forms.Platform.Android.FormsAppCompatActivity (the activity that hosts a Forms application;
// the device's headless platform shows the loaded application's pages).
namespace Xamarin.Forms.Platform.Android
{
    using global::Android.App;
    using global::Android.OS;
    using AColor = global::Android.Graphics.Color;

    public class FormsAppCompatActivity : Activity
    {
        public static int ToolbarResource { get; set; }

        public static int TabLayoutResource { get; set; }

        /// <summary>Stand-in: the application the activity loaded, read by the device.</summary>
        public static Xamarin.Forms.Application LoadedApplication { get; private set; }

        /// <summary>Stand-in: the colour last given to SetStatusBarColor.</summary>
        public AColor StatusBarColor { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>Makes the application current and starts it, as the activity's start does on Android.</summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            LoadedApplication = application;
            Xamarin.Forms.Application.Current = application;
            application.SendStart();
        }

        public void SetStatusBarColor(AColor color)
        {
            StatusBarColor = color;
        }
    }
}
