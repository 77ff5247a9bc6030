// Stand-in: Xamarin.Forms.Forms of the Android platform (Init only records that it ran: the device installs the
// headless platform before the activity starts).
namespace Xamarin.Forms
{
    using global::Android.Content;
    using global::Android.OS;

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            IsInitialized = true;
        }
    }
}
