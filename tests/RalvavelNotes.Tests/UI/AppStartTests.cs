/*
 * Builds the main view model over a fresh temporary data root and shows it in MainWindow. It then
 * checks that the window hosts a MainView with the welcome note selected, that this device is
 * listed among the synced devices, and that workspace.json was written to the root.
 */
using Avalonia.Controls;
using Xunit;
using Avalonia.Headless.XUnit;
using Ralvavel.Notes.UI;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;

namespace RalvavelNotes.Tests.UI;

public class AppStartTests
{
    [AvaloniaFact]
    public async Task StartShowsTheWelcomeNoteInTheMainView()
    {
        var dataRoot = Path.Combine(Path.GetTempPath(), "ralvavel-start-" + Guid.NewGuid().ToString("N"));
        var window = new MainWindow { DataContext = await App.CreateMainViewModelAsync(dataRoot) };
        window.Show();

        var view = Assert.IsType<MainView>(window.Content);
        var viewModel = Assert.IsType<MainViewModel>(view.DataContext);
        Assert.Equal("Welcome to Ralvavel Notes", viewModel.SelectedNote?.Title);
        Assert.Contains(viewModel.SyncedDevices, device => device.IsFromThisDevice);
        Assert.True(File.Exists(Path.Combine(dataRoot, "workspace.json")));
        window.Close();
    }
}
