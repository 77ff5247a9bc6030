// Stand-in: Android.Runtime.JniHandleOwnership (how a Java handle passed to a managed peer is owned).
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }
}
