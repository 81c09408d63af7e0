/*
 * Code-behind click handlers for the main view's tool windows: network chat, connectivity monitor,
 * port scanner, QA test data, sound samples, anagram and Scrabble word finders, and time tools.
 * The network, monitor and port-scan handlers only forward to async view-model methods. The QA,
 * word and time handlers read and write named controls directly and call the helpers in _qaTools,
 * _soundSamples, _textWordTools and _timeTools. The QA text boxes are the record's only store:
 * values are generated into them and rebuilt from them on every copy. The stopwatch and countdown
 * share state in _timerElapsed, _timerStartedUtc, _countdownRemaining and _countdownEndsUtc, where
 * a non-null anchor means that clock is running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.Core.Services;
using Ralvavel.Notes.UI.ViewModels;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Each network chat handler returns without acting when ViewModel is null and otherwise awaits
    /// the matching view-model method. They are async void because they are event handlers, so the
    /// button does not wait for the task to finish.
    /// </summary>
    private async void OnNetworkChatActivate(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.ActivateNetworkChatAsync();
    }

    private async void OnNetworkChatDeactivate(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.DeactivateNetworkChatAsync();
    }

    private async void OnNetworkChatSend(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.SendNetworkChatMessageAsync();
    }

    private async void OnNetworkChatFetch(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.FetchNetworkChatMessagesAsync();
    }

    /// <summary>
    /// Lets the user pick where monitor results go, but stores only a path that maps to a local
    /// file. Picker problems are reported through ConnectivityMonitorStatus rather than thrown.
    /// </summary>
    private async void OnConnectivityMonitorSelectOutputFile(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel?.StorageProvider is null)
        {
            ViewModel.ConnectivityMonitorStatus = "File selection is not available on this device.";
            return;
        }

        // No overwrite prompt is shown, and the status set below tells the user results are
        // appended to the chosen file. The suggested name is the file-name part of the current
        // output path.
        var file = await topLevel.StorageProvider.SaveFilePickerAsync(
            new Avalonia.Platform.Storage.FilePickerSaveOptions
            {
                Title = "Choose where to save connectivity monitor results",
                SuggestedFileName = Path.GetFileName(ViewModel.ConnectivityMonitorOutputFilePath),
                DefaultExtension = "tsv",
                ShowOverwritePrompt = false
            });

        // A null file means the dialog was cancelled, so the stored path and status stay
        // unchanged.
        if (file is null)
        {
            return;
        }

        // TryGetLocalPath yields null for storage items without a local file-system path. Such
        // picks are rejected with a status message because the view model is given a plain path
        // string.
        var localPath = file.TryGetLocalPath();
        if (string.IsNullOrWhiteSpace(localPath))
        {
            ViewModel.ConnectivityMonitorStatus = "The selected save location does not expose a local file path on this device.";
            return;
        }

        ViewModel.ConnectivityMonitorOutputFilePath = localPath;
        ViewModel.ConnectivityMonitorStatus = $"Connectivity monitor results will be appended to {localPath}.";
    }

    /// <summary>
    /// The start, pause, resume and stop handlers only forward to the view model after the null
    /// check; no run-state checks happen here.
    /// </summary>
    private async void OnConnectivityMonitorStart(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.StartConnectivityMonitorAsync();
    }

    private async void OnConnectivityMonitorPause(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.PauseConnectivityMonitorAsync();
    }

    private async void OnConnectivityMonitorResume(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.ResumeConnectivityMonitorAsync();
    }

    private async void OnConnectivityMonitorStop(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.StopConnectivityMonitorAsync();
    }

    /// <summary>
    /// Opening the port scanner is synchronous, while closing it awaits the view model. The scan,
    /// export and import handlers that follow are plain null-guarded forwards.
    /// </summary>
    private void OnOpenPortScanner(object? sender, RoutedEventArgs e)
    {
        ViewModel?.OpenPortScannerWindow();
    }

    private async void OnClosePortScanner(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.ClosePortScannerWindowAsync();
    }

    private async void OnPortScanStart(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.StartPortScanAsync();
    }

    private async void OnPortScanPause(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.PausePortScanAsync();
    }

    private async void OnPortScanResume(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.ResumePortScanAsync();
    }

    private async void OnPortScanStop(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.StopPortScanAsync();
    }

    private async void OnPortScanExport(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.ExportPortScanAsync();
    }

    private async void OnPortScanImport(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.ImportPortScanAsync();
    }

    /// <summary>
    /// The first-name box decides whether the form already holds a record. A fresh record is
    /// generated only when that box is blank, so values edited earlier survive reopening the
    /// window. The fields are filled even when ViewModel is null.
    /// </summary>
    private void OnOpenQaTools(object? sender, RoutedEventArgs e)
    {
        ViewModel?.OpenQaToolsWindow();
        if (string.IsNullOrWhiteSpace(QaFirstNameTextBox.Text))
        {
            PopulateQaFields(_qaTools.GenerateTestData());
            UpdateQaToolStatus("Generated a new QA test data record.");
        }
        else
        {
            UpdateQaToolStatus("Edit the generated values or create a fresh QA record.");
        }
    }

    private void OnCloseQaTools(object? sender, RoutedEventArgs e)
    {
        ViewModel?.CloseQaToolsWindow();
    }

    /// <summary>
    /// Replaces every field with a newly generated record, discarding any edits.
    /// </summary>
    private void OnGenerateQaData(object? sender, RoutedEventArgs e)
    {
        PopulateQaFields(_qaTools.GenerateTestData());
        UpdateQaToolStatus("Generated a new QA test data record.");
    }

    /// <summary>
    /// Each per-field copy button carries its field key in Tag. A key is a QaTestDataRecord
    /// property name or DebitCardFull, and a button without a string Tag is ignored.
    /// </summary>
    private async void OnCopyQaField(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button button || button.Tag is not string fieldKey)
        {
            return;
        }

        var value = GetQaFieldValue(fieldKey);
        // Blank or whitespace-only values produce a status message instead of a clipboard write.
        // This includes the empty string returned for an unrecognised key.
        if (string.IsNullOrWhiteSpace(value))
        {
            UpdateQaToolStatus("There is no field value to copy yet.");
            return;
        }

        await CopyQaTextToClipboardAsync(value, $"Copied {GetQaFieldLabel(fieldKey)}.");
    }

    /// <summary>
    /// The whole-record copies serialise whatever is currently in the text boxes, so user edits are
    /// included.
    /// </summary>
    private async void OnCopyQaInline(object? sender, RoutedEventArgs e)
    {
        await CopyQaTextToClipboardAsync(BuildQaRecordFromFields().ToInlineText(), "Copied the full QA record as inline text.");
    }

    private async void OnCopyQaJson(object? sender, RoutedEventArgs e)
    {
        await CopyQaTextToClipboardAsync(BuildQaRecordFromFields().ToJson(), "Copied the full QA record as JSON.");
    }

    private async void OnCopyQaXml(object? sender, RoutedEventArgs e)
    {
        await CopyQaTextToClipboardAsync(BuildQaRecordFromFields().ToXml(), "Copied the full QA record as XML.");
    }

    /// <summary>
    /// Writes each of the eighteen record properties into its matching text box.
    /// BuildQaRecordFromFields is the reverse mapping and must list the same pairs.
    /// </summary>
    private void PopulateQaFields(QaTestDataRecord record)
    {
        QaFirstNameTextBox.Text = record.FirstName;
        QaLastNameTextBox.Text = record.LastName;
        QaDateOfBirthTextBox.Text = record.DateOfBirth;
        QaEducationLevelTextBox.Text = record.EducationLevel;
        QaIncomeLevelTextBox.Text = record.IncomeLevel;
        QaMaritalStatusTextBox.Text = record.MaritalStatus;
        QaGenderTextBox.Text = record.Gender;
        QaAddressLine1TextBox.Text = record.AddressLine1;
        QaCityTextBox.Text = record.City;
        QaStateTextBox.Text = record.State;
        QaZipCodeTextBox.Text = record.ZipCode;
        QaPhoneNumberTextBox.Text = record.PhoneNumber;
        QaEmailAddressTextBox.Text = record.EmailAddress;
        QaCompanyNameTextBox.Text = record.CompanyName;
        QaDebitCardBrandTextBox.Text = record.DebitCardBrand;
        QaDebitCardNumberTextBox.Text = record.DebitCardNumber;
        QaDebitCardExpirationTextBox.Text = record.DebitCardExpiration;
        QaDebitCardCvvTextBox.Text = record.DebitCardCvv;
    }

    /// <summary>
    /// A null Text becomes an empty string, so the record never carries null into the serialisers
    /// or the blank checks in the copy handlers.
    /// </summary>
    private QaTestDataRecord BuildQaRecordFromFields()
    {
        return new QaTestDataRecord
        {
            FirstName = QaFirstNameTextBox.Text ?? string.Empty,
            LastName = QaLastNameTextBox.Text ?? string.Empty,
            DateOfBirth = QaDateOfBirthTextBox.Text ?? string.Empty,
            EducationLevel = QaEducationLevelTextBox.Text ?? string.Empty,
            IncomeLevel = QaIncomeLevelTextBox.Text ?? string.Empty,
            MaritalStatus = QaMaritalStatusTextBox.Text ?? string.Empty,
            Gender = QaGenderTextBox.Text ?? string.Empty,
            AddressLine1 = QaAddressLine1TextBox.Text ?? string.Empty,
            City = QaCityTextBox.Text ?? string.Empty,
            State = QaStateTextBox.Text ?? string.Empty,
            ZipCode = QaZipCodeTextBox.Text ?? string.Empty,
            PhoneNumber = QaPhoneNumberTextBox.Text ?? string.Empty,
            EmailAddress = QaEmailAddressTextBox.Text ?? string.Empty,
            CompanyName = QaCompanyNameTextBox.Text ?? string.Empty,
            DebitCardBrand = QaDebitCardBrandTextBox.Text ?? string.Empty,
            DebitCardNumber = QaDebitCardNumberTextBox.Text ?? string.Empty,
            DebitCardExpiration = QaDebitCardExpirationTextBox.Text ?? string.Empty,
            DebitCardCvv = QaDebitCardCvvTextBox.Text ?? string.Empty
        };
    }

    /// <summary>
    /// Rebuilds the full record from the boxes on every call, then picks one value by key.
    /// Expiration and CVV have no keys of their own; DebitCardFull joins them. For example,
    /// expiration E and CVV C give "Expiration: E | CVV: C", which is never blank, so that copy
    /// always goes ahead.
    /// </summary>
    private string GetQaFieldValue(string fieldKey)
    {
        var record = BuildQaRecordFromFields();
        return fieldKey switch
        {
            nameof(QaTestDataRecord.FirstName) => record.FirstName,
            nameof(QaTestDataRecord.LastName) => record.LastName,
            nameof(QaTestDataRecord.DateOfBirth) => record.DateOfBirth,
            nameof(QaTestDataRecord.EducationLevel) => record.EducationLevel,
            nameof(QaTestDataRecord.IncomeLevel) => record.IncomeLevel,
            nameof(QaTestDataRecord.MaritalStatus) => record.MaritalStatus,
            nameof(QaTestDataRecord.Gender) => record.Gender,
            nameof(QaTestDataRecord.AddressLine1) => record.AddressLine1,
            nameof(QaTestDataRecord.City) => record.City,
            nameof(QaTestDataRecord.State) => record.State,
            nameof(QaTestDataRecord.ZipCode) => record.ZipCode,
            nameof(QaTestDataRecord.PhoneNumber) => record.PhoneNumber,
            nameof(QaTestDataRecord.EmailAddress) => record.EmailAddress,
            nameof(QaTestDataRecord.CompanyName) => record.CompanyName,
            nameof(QaTestDataRecord.DebitCardBrand) => record.DebitCardBrand,
            nameof(QaTestDataRecord.DebitCardNumber) => record.DebitCardNumber,
            "DebitCardFull" => $"Expiration: {record.DebitCardExpiration} | CVV: {record.DebitCardCvv}",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Supplies the wording of the copy status, so ZipCode yields "Copied ZIP code.". Its keys must
    /// stay in step with GetQaFieldValue.
    /// </summary>
    private static string GetQaFieldLabel(string fieldKey)
    {
        return fieldKey switch
        {
            nameof(QaTestDataRecord.FirstName) => "first name",
            nameof(QaTestDataRecord.LastName) => "last name",
            nameof(QaTestDataRecord.DateOfBirth) => "date of birth",
            nameof(QaTestDataRecord.EducationLevel) => "education level",
            nameof(QaTestDataRecord.IncomeLevel) => "income level",
            nameof(QaTestDataRecord.MaritalStatus) => "marital status",
            nameof(QaTestDataRecord.Gender) => "gender",
            nameof(QaTestDataRecord.AddressLine1) => "address",
            nameof(QaTestDataRecord.City) => "city",
            nameof(QaTestDataRecord.State) => "state",
            nameof(QaTestDataRecord.ZipCode) => "ZIP code",
            nameof(QaTestDataRecord.PhoneNumber) => "phone number",
            nameof(QaTestDataRecord.EmailAddress) => "email address",
            nameof(QaTestDataRecord.CompanyName) => "company",
            nameof(QaTestDataRecord.DebitCardBrand) => "debit card brand",
            nameof(QaTestDataRecord.DebitCardNumber) => "debit card number",
            "DebitCardFull" => "debit card expiration and CVV",
            _ => "field value"
        };
    }

    /// <summary>
    /// With no TopLevel or no clipboard, nothing is copied and the status says so. The success
    /// message appears only after SetTextAsync completes.
    /// </summary>
    private async Task CopyQaTextToClipboardAsync(string text, string successMessage)
    {
        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel?.Clipboard is null)
        {
            UpdateQaToolStatus("Clipboard access is not available on this device.");
            return;
        }

        await topLevel.Clipboard.SetTextAsync(text);
        UpdateQaToolStatus(successMessage);
    }

    private void UpdateQaToolStatus(string message)
    {
        QaToolStatusText.Text = message;
    }

    /// <summary>
    /// The sample name comes from the button's Tag, then its Content text, then an empty string,
    /// and is passed on as is. The running flag mirrors result.IsSuccess, so a failed start clears
    /// it.
    /// </summary>
    private async void OnPlaySoundSample(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null || sender is not Button button)
        {
            return;
        }

        var sampleName = button.Tag?.ToString() ?? button.Content?.ToString() ?? string.Empty;
        var result = await _soundSamples.StartAsync(sampleName);
        ViewModel.SoundSamplesStatus = result.Message;
        ViewModel.IsSoundSampleRunning = result.IsSuccess;
    }

    private async void OnStopSoundSample(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        // Unlike start, the running flag is cleared whatever StopAsync reports; only its message
        // is shown.
        var result = await _soundSamples.StopAsync();
        ViewModel.SoundSamplesStatus = result.Message;
        ViewModel.IsSoundSampleRunning = false;
    }

    /// <summary>
    /// The input is prefilled from the Text Tools editor only when the anagram box is blank. The
    /// hint status is set only when no status exists, so earlier input and result messages survive
    /// reopening.
    /// </summary>
    private void OnOpenAnagramTools(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        ViewModel.OpenAnagramWindow();
        if (string.IsNullOrWhiteSpace(AnagramInputTextBox.Text))
        {
            AnagramInputTextBox.Text = TextToolsEditorTextBox.Text ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(ViewModel.AnagramStatus))
        {
            ViewModel.AnagramStatus = "Enter letters to find words that can be made from them.";
        }
    }

    private void OnCloseAnagramTools(object? sender, RoutedEventArgs e)
    {
        ViewModel?.CloseAnagramWindow();
    }

    /// <summary>
    /// Overwrites any current anagram input with the editor text; a null editor text becomes empty.
    /// </summary>
    private void OnLoadAnagramFromTextTools(object? sender, RoutedEventArgs e)
    {
        AnagramInputTextBox.Text = TextToolsEditorTextBox.Text ?? string.Empty;
        if (ViewModel is not null)
        {
            ViewModel.AnagramStatus = "Loaded the current Text Tools text into the anagram helper.";
        }
    }

    private void OnRunAnagramSearch(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        // Results from FindAnagrams replace the collection's contents in place: it is cleared and
        // refilled rather than swapped for a new one. The status then reports the count, e.g.
        // "Found 12 word(s)…", or a no-match message for zero.
        var results = _textWordTools.FindAnagrams(AnagramInputTextBox.Text, 500);
        ViewModel.AnagramResults.Clear();
        foreach (var result in results)
        {
            ViewModel.AnagramResults.Add(result);
        }

        ViewModel.AnagramStatus = results.Count == 0
            ? "No dictionary words could be made from those letters."
            : $"Found {results.Count} word(s) that can be built from the entered letters.";
    }

    /// <summary>
    /// As with anagrams, the hint status is set only when none exists yet.
    /// </summary>
    private void OnOpenScrabbleTools(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        ViewModel.OpenScrabbleWindow();
        if (string.IsNullOrWhiteSpace(ViewModel.ScrabbleStatus))
        {
            ViewModel.ScrabbleStatus = "Fill any known slots to find words that match those positions.";
        }
    }

    private void OnCloseScrabbleTools(object? sender, RoutedEventArgs e)
    {
        ViewModel?.CloseScrabbleWindow();
    }

    /// <summary>
    /// Reduces any slot input to its first letter in upper case, skipping non-letters: "3ab"
    /// becomes "A", and "42" becomes empty because FirstOrDefault yields '\0' when no letter is
    /// found. The first letter wins, so typing B after an existing A gives "AB", which reverts to
    /// "A". To change a slot, the user clears it or types before the letter.
    /// </summary>
    private void OnScrabbleSlotChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        var firstLetter = (textBox.Text ?? string.Empty).FirstOrDefault(char.IsLetter);
        // If this assignment raises TextChanged again, the text is already one upper-case letter
        // or empty and maps to itself, so the rewrite settles.
        textBox.Text = firstLetter == '\0' ? string.Empty : char.ToUpperInvariant(firstLetter).ToString();
        // Moves the caret to the end of the possibly shortened text.
        textBox.CaretIndex = textBox.Text?.Length ?? 0;
    }

    /// <summary>
    /// Slots are cleared even without a view model; results and status are reset only when one
    /// exists.
    /// </summary>
    private void OnClearScrabbleSlots(object? sender, RoutedEventArgs e)
    {
        foreach (var textBox in GetScrabbleSlotTextBoxes())
        {
            textBox.Text = string.Empty;
        }

        if (ViewModel is not null)
        {
            ViewModel.ScrabbleResults.Clear();
            ViewModel.ScrabbleStatus = "Cleared all Scrabble slots.";
        }
    }

    private void OnRunScrabbleSearch(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        // Slot texts are collected in board order, blanks and nulls included, so each array index
        // marks a position (index 0 is slot 1). FindScrabbleMatches always receives all 15
        // entries.
        var slots = GetScrabbleSlotTextBoxes().Select(textBox => textBox.Text).ToArray();
        // A search with every slot blank is refused and earlier results are cleared, so stale
        // matches never sit beside the warning.
        if (!slots.Any(slot => !string.IsNullOrWhiteSpace(slot)))
        {
            ViewModel.ScrabbleStatus = "Enter at least one known letter before searching.";
            ViewModel.ScrabbleResults.Clear();
            return;
        }

        var results = _textWordTools.FindScrabbleMatches(slots, 500);
        ViewModel.ScrabbleResults.Clear();
        foreach (var result in results)
        {
            ViewModel.ScrabbleResults.Add(result);
        }

        ViewModel.ScrabbleStatus = results.Count == 0
            ? "No dictionary words matched the known slot positions."
            : $"Found {results.Count} word(s) that match the current slot pattern.";
    }

    /// <summary>
    /// The order of this list defines slot positions for both searching and clearing; a new list is
    /// built on each call.
    /// </summary>
    private IReadOnlyList<TextBox> GetScrabbleSlotTextBoxes() =>
    [
        ScrabbleSlot1TextBox,
        ScrabbleSlot2TextBox,
        ScrabbleSlot3TextBox,
        ScrabbleSlot4TextBox,
        ScrabbleSlot5TextBox,
        ScrabbleSlot6TextBox,
        ScrabbleSlot7TextBox,
        ScrabbleSlot8TextBox,
        ScrabbleSlot9TextBox,
        ScrabbleSlot10TextBox,
        ScrabbleSlot11TextBox,
        ScrabbleSlot12TextBox,
        ScrabbleSlot13TextBox,
        ScrabbleSlot14TextBox,
        ScrabbleSlot15TextBox
    ];

    /// <summary>
    /// Timers are initialised before anything can start them. Combo sources are reassigned on every
    /// open, but Julian is chosen only when nothing is selected. The time boxes get the current
    /// local time only when their Text is null, so values kept from an earlier visit remain.
    /// </summary>
    private void OnOpenTimeTools(object? sender, RoutedEventArgs e)
    {
        ViewModel?.OpenTimeToolsWindow();
        EnsureTimeToolTimersInitialized();

        TimeCalendarToComboBox.ItemsSource = _timeTools.AvailableCalendars;
        TimeCalendarFromComboBox.ItemsSource = _timeTools.AvailableCalendars;
        TimeCalendarToComboBox.SelectedItem ??= "Julian";
        TimeCalendarFromComboBox.SelectedItem ??= "Julian";
        TimeUtcInputTextBox.Text ??= DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        TimeDifferenceStartTextBox.Text ??= DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        TimeDifferenceEndTextBox.Text ??= DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        // The Gregorian box uses a blank check instead, so an emptied box is also refilled, with
        // today's date and no time part.
        if (string.IsNullOrWhiteSpace(TimeGregorianInputTextBox.Text))
        {
            TimeGregorianInputTextBox.Text = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        // Both displays are refreshed so a paused stopwatch or countdown kept from an earlier
        // visit shows its value at once.
        UpdateTimeToolsStatus("Use timers, UTC and Julian conversions, date differences, and calendar conversions.");
        UpdateTimerDisplay();
        UpdateCountdownDisplay();
    }

    private void OnCloseTimeTools(object? sender, RoutedEventArgs e)
    {
        // Both timers stop and both running anchors clear on close, but _timerElapsed and
        // _countdownRemaining are kept, so reopening shows the paused values rather than zero. The
        // running stopwatch segment is folded in first, as Pause does.
        if (_timerStartedUtc is not null)
        {
            _timerElapsed += DateTimeOffset.UtcNow - _timerStartedUtc.Value;
        }

        _timerStopwatchTimer.Stop();
        _countdownTimer.Stop();
        _timerStartedUtc = null;
        _countdownEndsUtc = null;
        ViewModel?.CloseTimeToolsWindow();
    }

    /// <summary>
    /// _timerStartedUtc marks the start of the current running segment, and _timerElapsed totals
    /// the finished segments. The ??= keeps the existing anchor if Start is pressed while running,
    /// so no time is lost.
    /// </summary>
    private void OnStartTimer(object? sender, RoutedEventArgs e)
    {
        EnsureTimeToolTimersInitialized();
        _timerStartedUtc ??= DateTimeOffset.UtcNow;
        _timerStopwatchTimer.Start();
        UpdateTimerDisplay();
        UpdateTimeToolsStatus("Timer started.");
    }

    /// <summary>
    /// Folds the running segment into _timerElapsed, e.g. 30 s kept plus a 45 s segment leaves 75
    /// s, then clears the anchor so a later Start opens a new segment. Pausing while already paused
    /// changes only the status.
    /// </summary>
    private void OnPauseTimer(object? sender, RoutedEventArgs e)
    {
        if (_timerStartedUtc is not null)
        {
            _timerElapsed += DateTimeOffset.UtcNow - _timerStartedUtc.Value;
            _timerStartedUtc = null;
        }

        _timerStopwatchTimer.Stop();
        UpdateTimerDisplay();
        UpdateTimeToolsStatus("Timer paused.");
    }

    /// <summary>
    /// Clears both parts of the stopwatch state, so the next Start counts from zero.
    /// </summary>
    private void OnResetTimer(object? sender, RoutedEventArgs e)
    {
        _timerStopwatchTimer.Stop();
        _timerStartedUtc = null;
        _timerElapsed = TimeSpan.Zero;
        UpdateTimerDisplay();
        UpdateTimeToolsStatus("Timer reset.");
    }

    /// <summary>
    /// Start always uses the typed hours, minutes and seconds, so a remainder kept by a pause is
    /// replaced, not resumed. TimeSpan normalises the parts, so 0 h, 90 min and 5 s becomes
    /// 1:30:05.
    /// </summary>
    private void OnStartCountdown(object? sender, RoutedEventArgs e)
    {
        EnsureTimeToolTimersInitialized();
        var hours = ParseInteger(TimeCountdownHoursTextBox.Text);
        var minutes = ParseInteger(TimeCountdownMinutesTextBox.Text);
        var seconds = ParseInteger(TimeCountdownSecondsTextBox.Text);
        var duration = new TimeSpan(hours, minutes, seconds);
        // A total of zero or less, such as all fields zero or 0 h, -5 min, 0 s, is rejected before
        // any state changes.
        if (duration <= TimeSpan.Zero)
        {
            UpdateTimeToolsStatus("Countdown needs a positive duration.");
            return;
        }

        // Both the starting remainder and an absolute end instant are stored; Pause derives the
        // remainder from the end instant and the current clock.
        _countdownRemaining = duration;
        _countdownEndsUtc = DateTimeOffset.UtcNow.Add(duration);
        _countdownTimer.Start();
        UpdateCountdownDisplay();
        UpdateTimeToolsStatus("Countdown started.");
    }

    private void OnPauseCountdown(object? sender, RoutedEventArgs e)
    {
        if (_countdownEndsUtc is not null)
        {
            // A countdown paused after its end time has passed keeps zero, not the overshoot.
            _countdownRemaining = TimeSpan.FromTicks(Math.Max(0, (_countdownEndsUtc.Value - DateTimeOffset.UtcNow).Ticks));
            // Clearing the end instant marks the countdown as stopped. For example, pausing 20 s
            // before the stored end leaves 20 s remaining.
            _countdownEndsUtc = null;
        }

        _countdownTimer.Stop();
        UpdateCountdownDisplay();
        UpdateTimeToolsStatus("Countdown paused.");
    }

    /// <summary>
    /// Unlike closing the window, reset discards the remainder as well as the end instant.
    /// </summary>
    private void OnResetCountdown(object? sender, RoutedEventArgs e)
    {
        _countdownTimer.Stop();
        _countdownEndsUtc = null;
        _countdownRemaining = TimeSpan.Zero;
        UpdateCountdownDisplay();
        UpdateTimeToolsStatus("Countdown reset.");
    }

    /// <summary>
    /// Input is parsed with assumeUtc false, and the result is shown as both UTC and local time
    /// with its offset. Only InvalidOperationException is caught, and its message becomes the
    /// status; on failure the result box keeps its previous text.
    /// </summary>
    private void OnConvertToUtc(object? sender, RoutedEventArgs e)
    {
        try
        {
            var parsed = _timeTools.ParseDateTime(TimeUtcInputTextBox.Text ?? string.Empty, assumeUtc: false);
            TimeUtcResultTextBox.Text =
                $"UTC: {parsed.ToUniversalTime():yyyy-MM-dd HH:mm:ss zzz}{Environment.NewLine}Local: {parsed.ToLocalTime():yyyy-MM-dd HH:mm:ss zzz}";
            UpdateTimeToolsStatus("Converted the date/time between local time and UTC.");
        }
        catch (InvalidOperationException ex)
        {
            UpdateTimeToolsStatus(ex.Message);
        }
    }

    private void OnConvertToJulian(object? sender, RoutedEventArgs e)
    {
        try
        {
            var parsed = _timeTools.ParseDateTime(TimeJulianDateInputTextBox.Text ?? string.Empty, assumeUtc: false);
            // Six decimal places of a day give a step of 0.0864 s, and invariant formatting keeps
            // a dot as the separator in any culture.
            TimeJulianResultTextBox.Text = _timeTools.ToJulianDay(parsed).ToString("0.000000", CultureInfo.InvariantCulture);
            UpdateTimeToolsStatus("Converted the date/time into Julian day format.");
        }
        catch (InvalidOperationException ex)
        {
            UpdateTimeToolsStatus(ex.Message);
        }
    }

    private void OnConvertFromJulian(object? sender, RoutedEventArgs e)
    {
        // Invariant parsing is tried first, then the current culture. So 123.5 parses everywhere,
        // while 123,5 fails invariant parsing because Float allows no group separators, and is
        // then read as 123.5 in a comma-decimal culture. Null text fails both and gets the status
        // message.
        if (!double.TryParse(TimeJulianValueInputTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var julianDay)
            && !double.TryParse(TimeJulianValueInputTextBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out julianDay))
        {
            UpdateTimeToolsStatus("Julian day must be a number.");
            return;
        }

        try
        {
            var parsed = _timeTools.FromJulianDay(julianDay);
            // The converted date goes into the same result box that OnConvertToJulian writes, as
            // local time with its offset.
            TimeJulianResultTextBox.Text = parsed.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture);
            UpdateTimeToolsStatus("Converted the Julian day into a local date/time.");
        }
        catch (InvalidOperationException ex)
        {
            UpdateTimeToolsStatus(ex.Message);
        }
    }

    /// <summary>
    /// Both Now buttons use the same local format as the defaults filled in when the window opens.
    /// </summary>
    private void OnDifferenceSetStartNow(object? sender, RoutedEventArgs e)
    {
        TimeDifferenceStartTextBox.Text = DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    private void OnDifferenceSetEndNow(object? sender, RoutedEventArgs e)
    {
        TimeDifferenceEndTextBox.Text = DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    private void OnCalculateDifference(object? sender, RoutedEventArgs e)
    {
        try
        {
            var start = _timeTools.ParseDateTime(TimeDifferenceStartTextBox.Text ?? string.Empty, assumeUtc: false);
            var end = _timeTools.ParseDateTime(TimeDifferenceEndTextBox.Text ?? string.Empty, assumeUtc: false);
            // The span is end minus start, so an end earlier than the start gives a negative span,
            // which FormatDuration receives as is.
            TimeDifferenceResultTextBox.Text = _timeTools.FormatDuration(end - start);
            UpdateTimeToolsStatus("Calculated the time span between the two dates.");
        }
        catch (InvalidOperationException ex)
        {
            UpdateTimeToolsStatus(ex.Message);
        }
    }

    /// <summary>
    /// Only the date part of the parsed input is converted, using the To combo's selection, or an
    /// empty name when nothing is selected. The From combo is not read here.
    /// </summary>
    private void OnConvertGregorianToCalendar(object? sender, RoutedEventArgs e)
    {
        try
        {
            var input = _timeTools.ParseDateTime(TimeGregorianInputTextBox.Text ?? string.Empty, assumeUtc: false);
            var calendar = TimeCalendarToComboBox.SelectedItem?.ToString() ?? string.Empty;
            TimeCalendarResultTextBox.Text = _timeTools.ConvertGregorianToCalendar(input.Date, calendar);
            UpdateTimeToolsStatus("Converted the Gregorian date into the selected calendar.");
        }
        catch (InvalidOperationException ex)
        {
            UpdateTimeToolsStatus(ex.Message);
        }
    }
}
