using System.Globalization;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;
using Xunit;

namespace RalvavelNotes.Tests.UI;

public sealed class TimeMathTests
{
    private MainView _view = null!;

    private async Task<MainViewModel> OpenAsync(string launcher)
    {
        var vm = await Ralvavel.Notes.UI.App.CreateMainViewModelAsync(Path.Combine(Path.GetTempPath(), "timemath-" + Guid.NewGuid()));
        _view = new MainView { DataContext = vm };
        new Window { Content = _view }.Show();
        Launch(launcher);
        return vm;
    }

    private void Launch(string caption) => Click(_view.FindControl<WrapPanel>("ToolLauncher")!, caption, 0);

    private T C<T>(string name) where T : Control => _view.FindControl<T>(name)!;

    private TextBox Box(string name, string? text = null)
    {
        var box = C<TextBox>(name);
        if (text is not null) box.Text = text;
        return box;
    }

    // Clicks the visible button with this caption (or Tag) near `near` (up = logical levels to climb).
    private static void Click(ILogical near, string caption, int up = 1)
    {
        for (var i = 0; i < up; i++) near = near.GetLogicalParent()!;
        near.GetLogicalDescendants().OfType<Button>()
            .First(b => (b.Content as string ?? b.Tag as string) == caption && b.IsEffectivelyVisible)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    private static async Task WaitAsync(Func<bool> done)
    {
        for (var t = 0; t < 4000 && !done(); t += 50)
        {
            await Task.Delay(50);
            Dispatcher.UIThread.RunJobs();
        }
    }

    [AvaloniaFact]
    public async Task StopwatchAndCountdownRun()
    {
        var vm = await OpenAsync("Time");
        var display = C<TextBlock>("TimeTimerDisplayTextBlock");
        Assert.True(display.IsEffectivelyVisible);
        Click(display, "Start");
        await WaitAsync(() => display.Text == "00:00:01");
        Click(display, "Pause");
        Assert.Equal("00:00:01", display.Text);

        Box("TimeCountdownSecondsTextBox", "1");
        var countdown = C<TextBlock>("TimeCountdownDisplayTextBlock");
        Click(countdown, "Start");
        await WaitAsync(() => vm.TimeToolsStatus == "Countdown completed.");
        Assert.Equal("Countdown completed.", vm.TimeToolsStatus);
        Assert.Equal("00:00:00", countdown.Text);
    }

    [AvaloniaFact]
    public async Task UtcJulianAndCalendarConversions()
    {
        var vm = await OpenAsync("Time");
        Click(Box("TimeUtcInputTextBox", "2024-02-29 12:00:00 +00:00"), "Convert");
        Assert.StartsWith("UTC: 2024-02-29 12:00:00 +00:00", Box("TimeUtcResultTextBox").Text);

        var julianIn = Box("TimeJulianDateInputTextBox", "2024-02-29 12:00:00 +00:00");
        Click(julianIn, "To Julian");
        var julianOut = Box("TimeJulianResultTextBox");
        Assert.Equal("2460370.000000", julianOut.Text);
        Box("TimeJulianValueInputTextBox", julianOut.Text);
        Click(julianIn, "From Julian");
        Assert.Equal(new DateTime(2024, 2, 29, 12, 0, 0), DateTimeOffset.Parse(julianOut.Text!, CultureInfo.InvariantCulture).UtcDateTime);

        C<ComboBox>("TimeCalendarToComboBox").SelectedItem = "Hebrew";
        Click(Box("TimeGregorianInputTextBox", "2024-02-29"), "To calendar");
        var result = Box("TimeCalendarResultTextBox");
        Assert.StartsWith("Hebrew: 5784-", result.Text);
        var ymd = result.Text!["Hebrew: ".Length..].Split('-');
        C<ComboBox>("TimeCalendarFromComboBox").SelectedItem = "Hebrew";
        Box("TimeCalendarYearTextBox", ymd[0]);
        Box("TimeCalendarMonthTextBox", ymd[1]);
        Click(Box("TimeCalendarDayTextBox", ymd[2]), "To Gregorian");
        Assert.Equal("2024-02-29", result.Text);

        Click(Box("TimeUtcInputTextBox", "not a date"), "Convert");
        Assert.StartsWith("The date and time could not be parsed", vm.TimeToolsStatus);
    }

    [AvaloniaFact]
    public async Task CalculatorAndShapes()
    {
        var vm = await OpenAsync("Math");
        var display = Box("MathCalculatorDisplayTextBox");
        foreach (var key in "(2+3)*4^2=") Click(display, key.ToString());
        Assert.Equal("80", display.Text);
        Click(display, "C");
        foreach (var key in "(2=") Click(display, key.ToString());
        Assert.Equal("The expression has mismatched parentheses.", vm.MathToolsStatus);

        Click(Box("MathCircleRadiusTextBox", "2"), "Calculate");
        Assert.Equal("4", Box("MathCircleDiameterTextBox").Text);
        Assert.StartsWith("12.56637", Box("MathCircleAreaTextBox").Text);
        Click(Box("MathCircleRadiusTextBox", "-1"), "Calculate");
        Assert.Equal("Circle radius must be greater than 0.", vm.MathToolsStatus);

        Box("MathTriangleSideBTextBox", "4");
        Click(Box("MathTriangleSideATextBox", "3"), "Calculate");
        Assert.Equal("5", Box("MathTriangleHypotenuseTextBox").Text);
    }

    [AvaloniaFact]
    public async Task QaGenerateAndCopyJson()
    {
        await OpenAsync("QA data");
        var first = Box("QaFirstNameTextBox");
        Click(first, "Generate", 2);
        Assert.False(string.IsNullOrWhiteSpace(first.Text));
        Click(first, "Copy JSON", 2);
        await WaitAsync(() => C<TextBlock>("QaToolStatusText").Text == "Copied the full QA record as JSON.");
        var json = await TopLevel.GetTopLevel(_view)!.Clipboard!.TryGetTextAsync();
        Assert.Equal(first.Text, JsonDocument.Parse(json!).RootElement.GetProperty("FirstName").GetString());
    }

    [AvaloniaFact]
    public async Task AnagramAndScrabble()
    {
        var vm = await OpenAsync("Scrabble");
        var slot1 = Box("ScrabbleSlot1TextBox", "7z");
        Box("ScrabbleSlot2TextBox", "e");
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("Z", slot1.Text);
        Click(slot1, "Find words", 2);
        Assert.Contains("zebra", vm.ScrabbleResults);
        Click(slot1, "Clear slots", 2);
        Assert.Equal(string.Empty, slot1.Text);
        Assert.Empty(vm.ScrabbleResults);

        var input = Box("AnagramInputTextBox", "listen");
        Launch("Anagram");
        Assert.True(vm.IsAnagramWindowOpen);
        Click(input, "Find words");
        Assert.Contains("silent", vm.AnagramResults);
    }
}
