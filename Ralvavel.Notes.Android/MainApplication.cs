using Android.App;
using Android.Runtime;
using System;

namespace Ralvavel.Notes.Android;

/// <summary>
/// Android application class intentionally kept as plain Android application runtime type.
/// </summary>
[Application]
public class MainApplication : global::Android.App.Application
{
    /// <summary>
    /// Android creates this class from native code, which needs this handle-and-ownership
    /// constructor signature.
    /// </summary>
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }
}
