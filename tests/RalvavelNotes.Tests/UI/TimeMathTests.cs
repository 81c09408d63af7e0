/*
 * Covers the time tools (stopwatch, countdown, and UTC, Julian and calendar conversions), the math
 * tools (calculator keys, circle and right triangle), QA test data with a JSON copy to the
 * clipboard, and the Scrabble and anagram helpers. OpenAsync builds a view model on a fresh temp
 * data root, shows it in a MainView kept in _view and presses the named launcher button. C and Box
 * look controls up in _view, so OpenAsync must run before them. Box writes text only when given
 * some, so it serves for both input and output boxes.
 */
using System.Globalization;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;
using Xunit;

namespace RalvavelNotes.Tests.UI;

public sealed class TimeMathTests : UiTest
{
    /// <summary>
    /// Holds the view that OpenAsync showed last; until then it is null, and the lookups would
    /// throw.
    /// </summary>
    private MainView _view = null!;

    private async Task<MainViewModel> OpenAsync(string launcher)
    {
        var vm = await Ralvavel.Notes.UI.App.CreateMainViewModelAsync(Path.Combine(Path.GetTempPath(), "timemath-" + Guid.NewGuid()));
        _view = new MainView { DataContext = vm };
        new Window { Content = _view }.Show();
        Press(_view, "", launcher);
        return vm;
    }

    /// <summary>
    /// Looks up a control by name in the current view; a missing name fails later, where the result
    /// is used.
    /// </summary>
    private T C<T>(string name) where T : Control => _view.FindControl<T>(name)!;

    private TextBox Box(string name, string? text = null)
    {
        var box = C<TextBox>(name);
        if (text is not null) box.Text = text;
        return box;
    }

    [AvaloniaFact]
    public async Task StopwatchAndCountdownRun()
    {
        var vm = await OpenAsync("Time");
        var display = C<TextBlock>("TimeTimerDisplayTextBlock");
        Assert.True(display.IsEffectivelyVisible);
        Press(_view, "Time tools", "Start");
        // Until polls every 50 ms for up to 20 s, so this waits for the first whole second to be
        // shown.
        await Until(() => display.Text == "00:00:01");
        Press(_view, "Time tools", "Pause");
        // After Pause, the display keeps the elapsed time.
        Assert.Equal("00:00:01", display.Text);
        // Closing the panel while the stopwatch runs keeps the time run since the last Start.
        Press(_view, "Time tools", "Start");
        await Until(() => display.Text == "00:00:02");
        Press(_view, "Time tools", "Close");
        Press(_view, "", "Time");
        // The stopwatch ran into a second second before the panel was closed, and reopening still
        // shows 00:00:02.
        Assert.Equal("00:00:02", display.Text);

        Box("TimeCountdownSecondsTextBox", "1");
        var countdown = C<TextBlock>("TimeCountdownDisplayTextBlock");
        // The control name as the panel makes Press take the first Start after the countdown
        // display, not the stopwatch's Start above it.
        Press(_view, "TimeCountdownDisplayTextBlock", "Start");
        await Until(() => vm.TimeToolsStatus == "Countdown completed.");
        Assert.Equal("Countdown completed.", vm.TimeToolsStatus);
        Assert.Equal("00:00:00", countdown.Text);
    }

    [AvaloniaFact]
    public async Task UtcJulianAndCalendarConversions()
    {
        var vm = await OpenAsync("Time");
        Box("TimeUtcInputTextBox", "2024-02-29 12:00:00 +00:00");
        Press(_view, "Time tools", "Convert");
        // StartsWith is used because the result goes on after the UTC line.
        Assert.StartsWith("UTC: 2024-02-29 12:00:00 +00:00", Box("TimeUtcResultTextBox").Text);

        Box("TimeJulianDateInputTextBox", "2024-02-29 12:00:00 +00:00");
        Press(_view, "Time tools", "To Julian");
        var julianOut = Box("TimeJulianResultTextBox");
        // Julian days begin at noon UTC, so noon on 2024-02-29 is the whole number 2460370, shown
        // with six decimals.
        Assert.Equal("2460370.000000", julianOut.Text);
        Box("TimeJulianValueInputTextBox", julianOut.Text);
        Press(_view, "Time tools", "From Julian");
        // From Julian writes a date back into the same result box, and it must parse to the
        // instant that went in.
        Assert.Equal(new DateTime(2024, 2, 29, 12, 0, 0), DateTimeOffset.Parse(julianOut.Text!, CultureInfo.InvariantCulture).UtcDateTime);

        C<ComboBox>("TimeCalendarToComboBox").SelectedItem = "Hebrew";
        Box("TimeGregorianInputTextBox", "2024-02-29");
        Press(_view, "Time tools", "To calendar");
        var result = Box("TimeCalendarResultTextBox");
        Assert.StartsWith("Hebrew: 5784-", result.Text);
        // The text after "Hebrew: " is split on '-' into year, month and day, which are then fed
        // back to convert the other way.
        var ymd = result.Text!["Hebrew: ".Length..].Split('-');
        C<ComboBox>("TimeCalendarFromComboBox").SelectedItem = "Hebrew";
        Box("TimeCalendarYearTextBox", ymd[0]);
        Box("TimeCalendarMonthTextBox", ymd[1]);
        Box("TimeCalendarDayTextBox", ymd[2]);
        Press(_view, "Time tools", "To Gregorian");
        // The Gregorian result is written to the same calendar result box.
        Assert.Equal("2024-02-29", result.Text);

        Box("TimeUtcInputTextBox", "not a date");
        Press(_view, "Time tools", "Convert");
        Assert.StartsWith("The date and time could not be parsed", vm.TimeToolsStatus);
    }

    [AvaloniaFact]
    public async Task CalculatorAndShapes()
    {
        var vm = await OpenAsync("Math");
        var display = Box("MathCalculatorDisplayTextBox");
        // Each character is pressed as a key; the result 80 is 5 × 16, so ^ binds tighter than *.
        foreach (var key in "(2+3)*4^2=") Press(_view, "Math tools", key.ToString());
        Assert.Equal("80", display.Text);
        Press(_view, "Math tools", "C");
        // "(2" never closes its parenthesis, so pressing = reports the mismatch in the status.
        foreach (var key in "(2=") Press(_view, "Math tools", key.ToString());
        Assert.Equal("The expression has mismatched parentheses.", vm.MathToolsStatus);

        Box("MathCircleRadiusTextBox", "2");
        Press(_view, "Math tools", "Calculate");
        Assert.Equal("4", Box("MathCircleDiameterTextBox").Text);
        // Radius 2 gives diameter 4 and area π·4 ≈ 12.566370.
        Assert.StartsWith("12.56637", Box("MathCircleAreaTextBox").Text);
        Box("MathCircleRadiusTextBox", "-1");
        Press(_view, "Math tools", "Calculate");
        // Radii of 0 or less are rejected with a status message.
        Assert.Equal("Circle radius must be greater than 0.", vm.MathToolsStatus);

        Box("MathTriangleSideBTextBox", "4");
        Box("MathTriangleSideATextBox", "3");
        // Pressing Calculate after side A's box picks the triangle's button and not the circle's;
        // sides 3 and 4 give a hypotenuse of 5.
        Press(_view, "MathTriangleSideATextBox", "Calculate");
        Assert.Equal("5", Box("MathTriangleHypotenuseTextBox").Text);
    }

    [AvaloniaFact]
    public async Task QaGenerateAndCopyJson()
    {
        await OpenAsync("QA data");
        var first = Box("QaFirstNameTextBox");
        Press(_view, "QA test data", "Generate");
        Assert.False(string.IsNullOrWhiteSpace(first.Text));
        Press(_view, "QA test data", "Copy JSON");
        // The copy finishes asynchronously, so the test waits for the status before it reads the
        // clipboard.
        await Until(() => C<TextBlock>("QaToolStatusText").Text == "Copied the full QA record as JSON.");
        var json = await TopLevel.GetTopLevel(_view)!.Clipboard!.TryGetTextAsync();
        // The clipboard JSON must hold the same FirstName that the box shows.
        Assert.Equal(first.Text, JsonDocument.Parse(json!).RootElement.GetProperty("FirstName").GetString());
    }

    [AvaloniaFact]
    public async Task AnagramAndScrabble()
    {
        var vm = await OpenAsync("Scrabble");
        // Slots keep one letter and show it in upper case, so "7z" becomes "Z"; RunJobs lets the
        // change handling run first.
        var slot1 = Box("ScrabbleSlot1TextBox", "7z");
        Box("ScrabbleSlot2TextBox", "e");
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("Z", slot1.Text);
        Press(_view, "Scrabble helper", "Find words");
        Assert.Contains("zebra", vm.ScrabbleResults);
        Press(_view, "Scrabble helper", "Clear slots");
        Assert.Equal(string.Empty, slot1.Text);
        // Clear slots empties both the slots and the result list.
        Assert.Empty(vm.ScrabbleResults);

        Box("AnagramInputTextBox", "listen");
        Press(_view, "", "Anagram");
        Assert.True(vm.IsAnagramWindowOpen);
        Press(_view, "Anagram helper", "Find words");
        Assert.Contains("silent", vm.AnagramResults);
        vm.OpenCameraToolsWindow();
        // Opening the camera tools closes the anagram window.
        Assert.False(vm.IsAnagramWindowOpen);
    }
}
