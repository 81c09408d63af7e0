using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Ralvavel.Notes.Core;
using Ralvavel.Notes.Core.Services;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;

namespace Ralvavel.Notes.UI;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// The window or view is shown at once; the workspace loads behind it and becomes its
    /// DataContext when ready.
    /// </summary>
    public override async void OnFrameworkInitializationCompleted()
    {
        StyledElement? root = null;
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            root = desktop.MainWindow = new MainWindow();
        }
        else if (ApplicationLifetime is ISingleViewApplicationLifetime singleView)
        {
            root = singleView.MainView = new MainView();
        }

        base.OnFrameworkInitializationCompleted();

        if (root is not null)
        {
            root.DataContext = await CreateMainViewModelAsync(NotesStorage.GetDefaultDataRoot());
        }
    }

    /// <summary>
    /// Opens the workspace under dataRoot and returns its loaded view model with auto-sync running.
    /// Hosts without BLE or P2P get the no-op services.
    /// </summary>
    public static async Task<MainViewModel> CreateMainViewModelAsync(string dataRoot)
    {
        var workspace = NotesWorkspace.CreateDefault(dataRoot);
        await workspace.InitializeAsync();
        var viewModel = new MainViewModel(workspace);
        await viewModel.LoadAsync();
        viewModel.StartAutoSync();
        return viewModel;
    }
}
