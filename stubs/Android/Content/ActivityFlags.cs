// Stand-in: Android.Content.ActivityFlags (intent flags that steer how an activity is started).
namespace Android.Content
{
    using System;

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }
}
