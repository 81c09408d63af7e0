/*
 * Hosts the Avalonia App as the Android activity, logging before and after create and resume, and
 * passing the Android-customized builder to the shared AppHost configuration.
 */
using Avalonia;
using Avalonia.Android;
using Android.OS;
using Ralvavel.Notes.UI;

namespace Ralvavel.Notes.Android;

/// <summary>
/// Main activity for Android application that hosts the Avalonia application.
/// </summary>
public partial class MainActivity : AvaloniaMainActivity<App>
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        global::Android.Util.Log.Warn(LogTag, "MainActivity.OnCreate starting.");
        // The completion log below is written only if this base call returns without throwing.
        base.OnCreate(savedInstanceState);
        global::Android.Util.Log.Warn(LogTag, "MainActivity.OnCreate completed.");
    }

    protected override void OnResume()
    {
        global::Android.Util.Log.Warn(LogTag, "MainActivity.OnResume starting.");
        base.OnResume();
        global::Android.Util.Log.Warn(LogTag, "MainActivity.OnResume completed.");
    }

    protected override AppBuilder CustomizeAppBuilder(AppBuilder builder)
    {
        global::Android.Util.Log.Warn(LogTag, "CustomizeAppBuilder called.");
        // Android defaults are applied first, then the shared configuration.
        return AppHost.ConfigureShared(base.CustomizeAppBuilder(builder));
    }
}
