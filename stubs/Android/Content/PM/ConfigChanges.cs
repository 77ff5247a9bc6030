// Stand-in: Android.Content.PM.ConfigChanges (configuration changes an activity handles itself).
namespace Android.Content.PM
{
    using System;

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }
}
