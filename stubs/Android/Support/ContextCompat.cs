// Stand-in: Android.Support.V4.Content.ContextCompat (support-library access to resource values).
namespace Android.Support.V4.Content
{
    using Android.Content;

    public static class ContextCompat
    {
        public static int GetColor(Context context, int id)
        {
            return context.Resources.GetColor(id).ToArgb();
        }
    }
}
