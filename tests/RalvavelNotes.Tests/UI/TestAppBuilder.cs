using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(RalvavelNotes.Tests.UI.TestAppBuilder))]

namespace RalvavelNotes.Tests.UI;

public static class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<Ralvavel.Notes.UI.App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
