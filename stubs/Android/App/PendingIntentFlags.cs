// Stand-in: Android.App.PendingIntentFlags.
namespace Android.App
{
    using System;

    /// <summary>
    /// Lacks Android's other flags, such as Immutable and NoCreate.
    /// </summary>
    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        OneShot = 0x40000000
    }
}
