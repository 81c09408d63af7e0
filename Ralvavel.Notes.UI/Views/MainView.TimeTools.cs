/*
 * Handlers for the time-tools panel: they convert a date from a chosen calendar to Gregorian, and
 * they refresh a stopwatch and a countdown from shared timing fields. Results and errors are
 * reported through the view model's status text. The stopwatch shows banked time plus the span
 * since its UTC start. The countdown recomputes what is left from a fixed UTC end time on each
 * tick, stopping its timer at zero.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Microsoft.Win32;
using Ralvavel.Notes.Core;
using Ralvavel.Notes.UI.Controls;
using Ralvavel.Notes.UI.ViewModels;
using System.Globalization;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    private void OnConvertCalendarToGregorian(object? sender, RoutedEventArgs e)
    {
        var selectedCalendar = TimeCalendarFromComboBox.SelectedItem?.ToString() ?? string.Empty;
        // The three fields are parsed with the invariant culture, and the first one that fails
        // stops the conversion before the service is called.
        if (!int.TryParse(TimeCalendarYearTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var year) ||
            !int.TryParse(TimeCalendarMonthTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var month) ||
            !int.TryParse(TimeCalendarDayTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var day))
        {
            UpdateTimeToolsStatus("Calendar year, month, and day must all be whole numbers.");
            return;
        }

        try
        {
            // Any InvalidOperationException the conversion throws has its message shown as the
            // status, and the result box is left unchanged.
            var gregorian = _timeTools.ConvertCalendarToGregorian(selectedCalendar, year, month, day);
            TimeCalendarResultTextBox.Text = gregorian.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            UpdateTimeToolsStatus("Converted the selected calendar date into Gregorian format.");
        }
        catch (InvalidOperationException ex)
        {
            UpdateTimeToolsStatus(ex.Message);
        }
    }

    private void EnsureTimeToolTimersInitialized()
    {
        // Removing the handlers before adding them means repeated calls leave exactly one
        // subscription per timer.
        _timerStopwatchTimer.Tick -= OnTimerTick;
        _countdownTimer.Tick -= OnCountdownTick;
        _timerStopwatchTimer.Tick += OnTimerTick;
        _countdownTimer.Tick += OnCountdownTick;
    }

    private void OnTimerTick(object? sender, EventArgs e)
    {
        UpdateTimerDisplay();
    }

    private void OnCountdownTick(object? sender, EventArgs e)
    {
        if (_countdownEndsUtc is null)
        {
            return;
        }

        // Measuring against the absolute end time, rather than subtracting per tick, keeps late or
        // skipped ticks from adding drift.
        var remaining = _countdownEndsUtc.Value - DateTimeOffset.UtcNow;
        if (remaining <= TimeSpan.Zero)
        {
            _countdownTimer.Stop();
            _countdownEndsUtc = null;
            _countdownRemaining = TimeSpan.Zero;
            UpdateCountdownDisplay();
            UpdateTimeToolsStatus("Countdown completed.");
            return;
        }

        _countdownRemaining = remaining;
        UpdateCountdownDisplay();
    }

    private void UpdateTimerDisplay()
    {
        var elapsed = _timerElapsed;
        // The running segment counts only while a start time is set. A stopped stopwatch shows
        // just the banked total.
        if (_timerStartedUtc is not null)
        {
            elapsed += DateTimeOffset.UtcNow - _timerStartedUtc.Value;
        }

        TimeTimerDisplayTextBlock.Text = elapsed.ToString(@"hh\:mm\:ss");
    }

    private void UpdateCountdownDisplay()
    {
        TimeCountdownDisplayTextBlock.Text = _countdownRemaining <= TimeSpan.Zero
            ? "00:00:00"
            : _countdownRemaining.ToString(@"hh\:mm\:ss");
    }

    private void UpdateTimeToolsStatus(string message)
    {
        // With no view model attached, the message is dropped.
        if (ViewModel is not null)
        {
            ViewModel.TimeToolsStatus = message;
        }
    }

    private static int ParseInteger(string? value)
    {
        // Unparsable input gives 0, and negatives are clamped: "-5" gives 0, and "42" gives 42.
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) ? Math.Max(0, parsed) : 0;
    }
}
