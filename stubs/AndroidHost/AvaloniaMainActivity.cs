// Stands in for Android: Avalonia.Android's activity, showing the single view in a desktop window.
using Android.OS;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace Avalonia.Android;

public abstract class AvaloniaMainActivity<TApp> where TApp : Application, new()
{
    /// <summary>The desktop window that plays the Android screen; set by OnCreate.</summary>
    public Window? Window { get; private set; }

    /// <summary>
    /// Starts the app with a single-view lifetime and shows its MainView in a window. When Avalonia
    /// is already set up (a headless test), the platform is not set up a second time.
    /// </summary>
    protected virtual void OnCreate(Bundle? savedInstanceState)
    {
        var lifetime = new SingleViewLifetime();
        var builder = CustomizeAppBuilder(AppBuilder.Configure<TApp>());
        if (Application.Current is null)
        {
            builder.UsePlatformDetect().SetupWithLifetime(lifetime);
        }
        else
        {
            // Avalonia already runs (a headless test) and its app's lifetime is fixed: a fresh TApp,
            // never set up as a second platform app, runs only its framework-init with the lifetime.
            new TApp { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();
        }

        Window = new Window { Title = "Ralvavel Notes (Android stand-in)", Width = 1280, Height = 820, Content = lifetime.MainView };
        Window.Show();
    }

    protected virtual void OnResume()
    {
    }

    protected virtual AppBuilder CustomizeAppBuilder(AppBuilder builder) => builder;

    internal void Create(Bundle? savedInstanceState) => OnCreate(savedInstanceState);

    internal void Resume() => OnResume();
}

public class SingleViewLifetime : ISingleViewApplicationLifetime
{
    public Control? MainView { get; set; }
}

/// <summary>Plays the Android OS: creates and resumes an activity.</summary>
public static class ActivityHost
{
    public static Window Launch<TApp>(AvaloniaMainActivity<TApp> activity) where TApp : Application, new()
    {
        activity.Create(null);
        activity.Resume();
        return activity.Window!;
    }
}
