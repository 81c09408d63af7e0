// Stands in for Android: Android.Util.Log writes to stdout instead of logcat.
namespace Android.Util;

public static class Log
{
    public static int Warn(string tag, string msg)
    {
        Console.WriteLine($"W/{tag}: {msg}");
        return 0;
    }
}
