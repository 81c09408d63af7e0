// Stands in for Android: the Android.App types the Android head uses.
namespace Android.App;

public class Application
{
    protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
    {
    }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string? Label { get; set; }

    public bool MainLauncher { get; set; }
}
