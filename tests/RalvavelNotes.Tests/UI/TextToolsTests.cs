using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;
using Xunit;

namespace RalvavelNotes.Tests.UI;

public sealed class TextToolsTests
{
    private static async Task<(MainView View, MainViewModel Vm, string Dir)> OpenAsync()
    {
        var dir = Path.Combine(Path.GetTempPath(), "texttools-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var vm = await Ralvavel.Notes.UI.App.CreateMainViewModelAsync(Path.Combine(dir, "data"));
        var view = new MainView { DataContext = vm };
        new Window { Content = view }.Show();
        Dispatcher.UIThread.RunJobs();
        return (view, vm, dir);
    }

    private static T Get<T>(MainView view, string name) where T : Control => view.FindControl<T>(name)!;

    // Clicks the button with this caption in the tool panel that holds the named control.
    private static void Click(MainView view, string controlInPanel, string caption)
    {
        var panel = Get<Control>(view, controlInPanel).FindLogicalAncestorOfType<Border>()!;
        var button = panel.GetLogicalDescendants().OfType<Button>().Single(b => caption.Equals(b.Content));
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    private static async Task WaitForAsync(Func<bool> done)
    {
        for (var i = 0; i < 250 && !done(); i++)
        {
            await Task.Delay(20);
            Dispatcher.UIThread.RunJobs();
        }
    }

    [AvaloniaFact]
    public async Task OpensFindsReplacesAndSavesCsv()
    {
        var (view, vm, dir) = await OpenAsync();
        vm.OpenTextToolsWindow();
        var csvPath = Path.Combine(dir, "people.csv");
        await File.WriteAllTextAsync(csvPath, "name,age\nann,31\nbob,42\n");
        var editor = Get<TextBox>(view, "TextToolsEditorTextBox");
        var status = Get<TextBlock>(view, "TextToolStatusText");

        Get<TextBox>(view, "TextOpenPathTextBox").Text = csvPath;
        Click(view, "TextOpenPathTextBox", "Open");
        await WaitForAsync(() => status.Text?.StartsWith("Opened") == true);
        Assert.Equal("name,age\nann,31\nbob,42\n", editor.Text);
        // The format is detected when the editor reports its text change, which it posts.
        await WaitForAsync(() => Get<TextBlock>(view, "TextDetectedFormatText").Text?.Contains("CSV") == true);
        Assert.Contains("CSV", Get<TextBlock>(view, "TextDetectedFormatText").Text);

        Get<TextBox>(view, "TextFindTextBox").Text = @"\d+";
        Get<CheckBox>(view, "TextRegexModeCheckBox").IsChecked = true;
        Click(view, "TextFindTextBox", "Find");
        Assert.Equal("31", editor.Text!.Substring(editor.SelectionStart, editor.SelectionEnd - editor.SelectionStart));

        Get<TextBox>(view, "TextReplaceTextBox").Text = "#";
        Click(view, "TextReplaceTextBox", "Replace all");
        Assert.Equal("name,age\nann,#\nbob,#\n", Get<TextBox>(view, "TextToolsOutputTextBox").Text);

        Get<TextBox>(view, "TextSavePathTextBox").Text = Path.Combine(dir, "out");
        Click(view, "TextSavePathTextBox", "Save");
        await WaitForAsync(() => status.Text?.StartsWith("Saved") == true);
        Assert.Equal("name,age\nann,#\nbob,#\n", await File.ReadAllTextAsync(Path.Combine(dir, "out.csv")));
    }

    [AvaloniaFact]
    public async Task InvalidRegexIsReported()
    {
        var (view, vm, _) = await OpenAsync();
        vm.OpenTextToolsWindow();
        Get<TextBox>(view, "TextToolsEditorTextBox").Text = "abc";
        Get<TextBox>(view, "TextFindTextBox").Text = "(abc";
        Get<CheckBox>(view, "TextRegexModeCheckBox").IsChecked = true;
        Click(view, "TextFindTextBox", "Find");
        Assert.StartsWith("The regular expression is invalid:", Get<TextBlock>(view, "TextToolStatusText").Text);
    }

    [AvaloniaFact]
    public async Task Base64RoundTripsUtf8AndReportsInvalidInput()
    {
        var (view, vm, _) = await OpenAsync();
        vm.OpenEncodingToolsWindow();
        var source = Get<TextBox>(view, "EncodingSourceTextBox");
        var result = Get<TextBox>(view, "EncodingResultTextBox");

        source.Text = "héllo";
        Click(view, "EncodingSourceTextBox", "Base64 encode");
        Assert.Equal("aMOpbGxv", result.Text);

        source.Text = result.Text;
        Click(view, "EncodingSourceTextBox", "Base64 decode");
        Assert.Equal("héllo", result.Text);

        source.Text = "%%%";
        Click(view, "EncodingSourceTextBox", "Base64 decode");
        Assert.StartsWith("Invalid Base64:", Get<TextBlock>(view, "EncodingToolStatusText").Text);
        Assert.Equal("héllo", result.Text);
    }
}
