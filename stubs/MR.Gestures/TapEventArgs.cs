// Stand-in: MR.Gestures TapEventArgs, the arguments of a tap gesture.
namespace MR.Gestures
{
    using System;

    public class TapEventArgs : EventArgs
    {
    }
}
