// Stand-in: Android.Content.Context (base of Activity and Application).
namespace Android.Content
{
    using Android.App;
    using Android.Content.Res;

    public abstract class Context
    {
        public Resources Resources { get; } = new Resources();

        /// <summary>Starts the intent's activity in the one task of this device (see Activity).</summary>
        public void StartActivity(Intent intent)
        {
            Activity.Start(intent);
        }
    }
}
