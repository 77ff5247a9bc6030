// Stand-in: Android.Content.PM.LaunchMode (how a started activity joins its task).
namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1
    }
}
