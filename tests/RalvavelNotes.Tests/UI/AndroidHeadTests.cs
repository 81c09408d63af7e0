using Android.Runtime;
using Avalonia.Android;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Ralvavel.Notes.Android;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;
using Xunit;

namespace RalvavelNotes.Tests.UI;

public class AndroidHeadTests
{
    /// <summary>
    /// The Android example's path: the stand-in OS creates MainApplication and MainActivity; the
    /// activity's create/resume run inside the headless platform and App's single-view branch.
    /// </summary>
    [AvaloniaFact]
    public async Task MainActivity_StartsTheSingleViewAppWithTheLoadedWorkspace()
    {
        var previousOut = Console.Out;
        var previousRoot = Environment.GetEnvironmentVariable("RALVAVEL_NOTES_DATA_ROOT");
        var dataRoot = Path.Combine(Path.GetTempPath(), "ralvavel-heads-" + Guid.NewGuid().ToString("N"));
        var output = new StringWriter();
        Window? window = null;
        try
        {
            Environment.SetEnvironmentVariable("RALVAVEL_NOTES_DATA_ROOT", dataRoot);
            Console.SetOut(output);
            _ = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            window = ActivityHost.Launch(new MainActivity());
            // Restored right after launch, so later output is not captured and other code sees the
            // usual data root.
            Console.SetOut(previousOut);
            Environment.SetEnvironmentVariable("RALVAVEL_NOTES_DATA_ROOT", previousRoot);

            var log = output.ToString();
            var order = new[]
            {
                "MainActivity.OnCreate starting.", "CustomizeAppBuilder called.", "MainActivity.OnCreate completed.",
                "MainActivity.OnResume starting.", "MainActivity.OnResume completed."
            }.Select(message => log.IndexOf(message, StringComparison.Ordinal)).ToArray();
            Assert.DoesNotContain(-1, order);
            // Every message must be present and their positions must ascend, so create fully
            // precedes resume.
            Assert.Equal(order.OrderBy(index => index), order);

            // Only App's single-view branch makes a bare MainView (the desktop one makes MainWindow).
            var view = Assert.IsType<MainView>(window.Content);
            Assert.True(window.IsVisible);

            // The view model arrives after launch; polling allows up to 200 × 50 ms = 10 seconds.
            for (var i = 0; i < 200 && view.DataContext is not MainViewModel; i++)
            {
                await Task.Delay(50);
            }

            var viewModel = Assert.IsType<MainViewModel>(view.DataContext);
            Assert.Contains(viewModel.Notes, note => note.Title == "Welcome to Ralvavel Notes");
            Assert.True(Directory.Exists(dataRoot));
        }
        finally
        {
            Console.SetOut(previousOut);
            Environment.SetEnvironmentVariable("RALVAVEL_NOTES_DATA_ROOT", previousRoot);
            window?.Close();
        }
    }
}
