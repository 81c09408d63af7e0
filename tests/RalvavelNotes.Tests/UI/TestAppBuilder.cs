using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(RalvavelNotes.Tests.UI.TestAppBuilder))]

namespace RalvavelNotes.Tests.UI;

public static class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp()
    {
        // Parts that open the default data root (the tagged notes editor) stay out of the user's folders.
        Environment.SetEnvironmentVariable(
            "RALVAVEL_NOTES_DATA_ROOT",
            Path.Combine(Path.GetTempPath(), "ralvavel-tests-" + Guid.NewGuid().ToString("N")));
        return AppBuilder.Configure<Ralvavel.Notes.UI.App>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }
}
