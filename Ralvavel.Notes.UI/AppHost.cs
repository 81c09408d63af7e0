using Avalonia;

namespace Ralvavel.Notes.UI;

/// <summary>
/// Builds the app for every head; each head adds its own platform on top.
/// </summary>
public static class AppHost
{
    public static AppBuilder BuildDesktopApp() => ConfigureShared(AppBuilder.Configure<App>());

    public static AppBuilder ConfigureShared(AppBuilder builder) => builder.LogToTrace();
}
