/*
 * Drives the text tools and encoding tools panels. It opens a CSV file, waits for format
 * detection, runs a regex find and replace-all, and saves to a path without an extension. It also
 * checks that an invalid regex and invalid Base64 are reported in the status text. OpenAsync makes
 * a temp folder holding the data root, shows MainView and runs queued dispatcher jobs before any
 * control is looked up. Tests set named controls, Press buttons, and use Until where a result
 * arrives after asynchronous work.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;
using Xunit;

namespace RalvavelNotes.Tests.UI;

public sealed class TextToolsTests : UiTest
{
    private static async Task<(MainView View, MainViewModel Vm, string Dir)> OpenAsync()
    {
        // The temp folder is the test's working area for input and output files, with the data
        // root inside it.
        var dir = Path.Combine(Path.GetTempPath(), "texttools-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var vm = await Ralvavel.Notes.UI.App.CreateMainViewModelAsync(Path.Combine(dir, "data"));
        var view = new MainView { DataContext = vm };
        new Window { Content = view }.Show();
        // Running queued jobs lets the work posted by Show finish before the test looks up
        // controls.
        Dispatcher.UIThread.RunJobs();
        return (view, vm, dir);
    }

    /// <summary>
    /// A missing name is not caught here; it fails later, where the result is used.
    /// </summary>
    private static T Get<T>(MainView view, string name) where T : Control => view.FindControl<T>(name)!;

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
        Press(view, "Text tools", "Open");
        // Opening completes asynchronously, so the test waits for the status to start with
        // "Opened".
        await Until(() => status.Text?.StartsWith("Opened") == true);
        Assert.Equal("name,age\nann,31\nbob,42\n", editor.Text);
        // The format is detected when the editor reports its text change, which it posts.
        await Until(() => Get<TextBlock>(view, "TextDetectedFormatText").Text?.Contains("CSV") == true);
        Assert.Contains("CSV", Get<TextBlock>(view, "TextDetectedFormatText").Text);

        Get<TextBox>(view, "TextFindTextBox").Text = @"\d+";
        Get<CheckBox>(view, "TextRegexModeCheckBox").IsChecked = true;
        Press(view, "Text tools", "Find");
        // In regex mode, \d+ selects the first run of digits, "31", because the header line holds
        // none.
        Assert.Equal("31", editor.Text!.Substring(editor.SelectionStart, editor.SelectionEnd - editor.SelectionStart));

        Get<TextBox>(view, "TextReplaceTextBox").Text = "#";
        Press(view, "Text tools", "Replace all");
        // Replace all puts its result in the output box, with both numbers replaced.
        Assert.Equal("name,age\nann,#\nbob,#\n", Get<TextBox>(view, "TextToolsOutputTextBox").Text);

        Get<TextBox>(view, "TextSavePathTextBox").Text = Path.Combine(dir, "out");
        Press(view, "Text tools", "Save");
        await Until(() => status.Text?.StartsWith("Saved") == true);
        // The save path has no extension, yet the file is written as out.csv, so the extension is
        // added from the detected format.
        Assert.Equal("name,age\nann,#\nbob,#\n", await File.ReadAllTextAsync(Path.Combine(dir, "out.csv")));
    }

    [AvaloniaFact]
    public async Task InvalidRegexIsReported()
    {
        var (view, vm, _) = await OpenAsync();
        vm.OpenTextToolsWindow();
        Get<TextBox>(view, "TextToolsEditorTextBox").Text = "abc";
        // An unclosed group makes the pattern fail to parse, which must appear in the status text
        // and not as an exception.
        Get<TextBox>(view, "TextFindTextBox").Text = "(abc";
        Get<CheckBox>(view, "TextRegexModeCheckBox").IsChecked = true;
        Press(view, "Text tools", "Find");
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
        Press(view, "Encoding tools", "Base64 encode");
        // In UTF-8, é takes two bytes, so the five letters become six bytes and the Base64 result
        // is eight characters.
        Assert.Equal("aMOpbGxv", result.Text);

        source.Text = result.Text;
        Press(view, "Encoding tools", "Base64 decode");
        Assert.Equal("héllo", result.Text);

        source.Text = "%%%";
        Press(view, "Encoding tools", "Base64 decode");
        // % is outside the Base64 alphabet, so decoding fails with a status message.
        Assert.StartsWith("Invalid Base64:", Get<TextBlock>(view, "EncodingToolStatusText").Text);
        // A failed decode leaves the previous result untouched.
        Assert.Equal("héllo", result.Text);
    }
}
