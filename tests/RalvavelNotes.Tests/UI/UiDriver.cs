using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Ralvavel.Notes.UI;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;
using Xunit;

namespace RalvavelNotes.Tests.UI;

/// <summary>Starts the program's view model in a shown MainView and presses its buttons.</summary>
public abstract class UiTest
{
    private readonly List<Window> _windows = [];

    /// <summary>Closes the test's windows and lays out what is queued, as the test's last step (the
    /// headless session drops its fonts as soon as the test method returns).</summary>
    protected void Finish()
    {
        _windows.ForEach(window => window.Close());
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
    }

    public static string TempDir(string name) => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"ralvavel-{name}-{Guid.NewGuid():N}")).FullName;

    protected async Task<(MainViewModel Vm, MainView View)> StartAsync(string name, string? dataRoot = null)
    {
        var vm = await App.CreateMainViewModelAsync(dataRoot ?? TempDir(name));
        var view = new MainView { DataContext = vm };
        var window = new Window { Content = view, Width = 1400, Height = 900 };
        _windows.Add(window);
        window.Show();
        return (vm, view);
    }

    /// <summary>Presses the button labelled text in the panel titled panel (or the launcher), or the
    /// first such button after the control named panel.</summary>
    public static void Press(MainView view, string panel, string text)
    {
        var all = (panel == "" ? view.FindControl<Control>("ToolLauncher")! : view).GetVisualDescendants().ToList();
        var title = all.FindIndex(visual => panel == "" || visual is TextBlock { Text: var t } block && t == panel && block.Classes.Contains("panelTitle")
            || visual is Control { Name: var name } && name == panel);
        var button = all.Skip(title).OfType<Button>().First(b => b.Content as string == text);
        Assert.True(button.IsEffectivelyEnabled, $"{text} is disabled");
        if (button.Command is { } command) command.Execute(button.CommandParameter);
        else button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    public static async Task Until(Func<bool> condition, int seconds = 20)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            await Task.Delay(50);
        }
    }

    public static List<string?> Texts(MainView view, string list)
    {
        view.UpdateLayout();
        return view.FindControl<Control>(list)!.GetVisualDescendants().OfType<TextBlock>().Select(block => block.Text).ToList();
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
