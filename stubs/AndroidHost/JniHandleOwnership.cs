// Stands in for Android: Android.Runtime.JniHandleOwnership.
namespace Android.Runtime;

public enum JniHandleOwnership
{
    DoNotTransfer = 0
}
