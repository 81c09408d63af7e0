using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Microsoft.Win32;
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.Core.Services;
using Ralvavel.Notes.UI.Controls;
using Ralvavel.Notes.UI.ViewModels;
using UiImageEditorToolMode = Ralvavel.Notes.UI.Controls.ImageEditorToolMode;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    private void OnTextUseRegexPreset(object? sender, RoutedEventArgs e)
{
    // Without a selected preset the Find box is left unchanged, and the user gets a status hint
    // instead.
    if (TextRegexPresetComboBox.SelectedItem is not TextRegexPreset preset)
    {
        UpdateTextToolStatus("Choose a regex preset first.");
        return;
    }

    TextFindTextBox.Text = preset.Pattern;
    // Turning regex mode on makes the next search treat the loaded pattern as a regular expression
    // rather than literal text, since IsRegexSearchEnabled reads this checkbox.
    TextRegexModeCheckBox.IsChecked = true;
    UpdateTextRegexPresetHint();
    UpdateTextToolStatus($"Loaded regex preset '{preset.Name}' into the Find box.");
}

private void UpdateTextRegexPresetHint()
{
    // The hint follows the current combo selection, and falls back to a general prompt when
    // nothing is selected. The "$1" note refers to .NET regex replacement syntax, where $n inserts
    // capture group n.
    if (TextRegexPresetComboBox.SelectedItem is TextRegexPreset preset)
    {
        TextRegexPresetHintText.Text = $"{preset.Description}. Replacement text supports capture groups like $1.";
        return;
    }

    TextRegexPresetHintText.Text = "Pick a built-in regex preset for common addresses, contact data, IDs, and developer values.";
}

private bool IsRegexSearchEnabled()
{
    // IsChecked is a nullable bool, so an indeterminate (null) checkbox counts as off.
    return TextRegexModeCheckBox.IsChecked == true;
}

/// <summary>
/// Returns null instead of throwing when the pattern is invalid, after putting the parser's message
/// in the status line. Callers must check for null before searching.
/// </summary>
private Regex? TryCreateSearchRegex(string searchText)
{
    try
    {
        // Matching ignores case, lets ^ and $ match at each line break rather than only at the
        // ends of the text, and compares case without regard to the user's culture.
        return new Regex(
            searchText,
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
    }
    catch (ArgumentException ex)
    {
        UpdateTextToolStatus($"The regular expression is invalid: {ex.Message}");
        return null;
    }
}

private void OnTextSwapInputOutput(object? sender, RoutedEventArgs e)
{
    // Both panes are read before either is written, so neither value is lost during the swap.
    var inputText = GetTextToolsInputText();
    var outputText = GetTextToolsOutputText();

    TextToolsEditorTextBox.Text = outputText;
    TextToolsOutputTextBox.Text = inputText;
    // The input pane now holds different text, so format detection is run again to keep the label
    // in step.
    UpdateDetectedTextFormat();
    UpdateTextToolStatus("Swapped the Text Tools input and output panes.");
}

private void UpdateTextToolStatus(string message)
{
    TextToolStatusText.Text = message;
}

private void UpdateDetectedTextFormat()
{
    // Detection runs on every call and uses the current input text. No result is cached.
    var detection = _textTools.DetectFormat(GetTextToolsInputText());
    TextDetectedFormatText.Text = $"Detected format: {detection.Description}";
}

private string GetTextToolsInputText() => TextToolsEditorTextBox.Text ?? string.Empty;
private string GetTextToolsOutputText() => TextToolsOutputTextBox.Text ?? string.Empty;

private string GetPreferredTextSaveContent()
{
    var outputText = GetTextToolsOutputText();
    // The output pane is saved when it holds any non-whitespace text. An empty or blank output
    // falls back to the input, so saving right after pasting still writes something.
    return string.IsNullOrWhiteSpace(outputText)
        ? GetTextToolsInputText()
        : outputText;
}

private void SetTextToolsOutput(string value)
{
    TextToolsOutputTextBox.Text = value;
}

/// <summary>
/// Tries the invariant culture first, so "1.5" always parses the same way, then falls back to the
/// user's culture for input like "1,5". NumberStyles.Float allows no group separator, so "1,5"
/// fails under the invariant culture and reaches the fallback.
/// </summary>
private static bool TryParseImageEditorNumber(string? value, out double parsedValue)
{
    return double.TryParse(
               value,
               NumberStyles.Float,
               CultureInfo.InvariantCulture,
               out parsedValue) ||
           double.TryParse(
               value,
               NumberStyles.Float,
               CultureInfo.CurrentCulture,
               out parsedValue);
}

private static bool TryParseImageEditorInteger(string? value, out int parsedValue)
{
    // Same two-step culture order as TryParseImageEditorNumber, but NumberStyles.Integer accepts
    // no decimal point, so "2.5" fails under both cultures.
    return int.TryParse(
               value,
               NumberStyles.Integer,
               CultureInfo.InvariantCulture,
               out parsedValue) ||
           int.TryParse(
               value,
               NumberStyles.Integer,
               CultureInfo.CurrentCulture,
               out parsedValue);
}

private bool TryGetSearchText(out string searchText)
{
    // Leading and trailing whitespace is trimmed, so a search for " x " looks for "x". Text that
    // is only whitespace counts as empty.
    searchText = (TextFindTextBox.Text ?? string.Empty).Trim();
    if (!string.IsNullOrWhiteSpace(searchText))
    {
        return true;
    }

    UpdateTextToolStatus("Enter text in the Find box first.");
    return false;
}

private void SelectTextRange(int start, int length)
{
    // Focus comes first so the selection is shown in the editor. The caret is put at the end of
    // the match, before the selection is set, because moving the caret clears the selection.
    TextToolsEditorTextBox.Focus();
    // The selection end is start + length, so a zero-length match leaves the caret at start with
    // nothing selected.
    TextToolsEditorTextBox.CaretIndex = start + length;
    TextToolsEditorTextBox.SelectionStart = start;
    TextToolsEditorTextBox.SelectionEnd = start + length;
}

private TextFormatKind GetDetectedTextFormatKind()
{
    // Detection runs again on the current input, so the result matches what the text holds right
    // now.
    return _textTools.DetectFormat(GetTextToolsInputText()).Kind;
}

private void SetSelectedImageToolMode(Ralvavel.Notes.UI.Controls.ImageEditorToolMode toolMode)
{
    ImageEditorSurface.SetToolMode(toolMode);
}

private UiImageEditorToolMode GetSelectedImageToolMode()
{
    // A null combo box or an index of -1 (nothing selected) both fall back to index 0, which maps
    // to Select.
    var selectedIndex = ImageToolModeComboBox?.SelectedIndex >= 0
        ? ImageToolModeComboBox.SelectedIndex
        : 0;

    // The arms follow the order of the items in ImageToolModeComboBox. Any index not listed,
    // including 0, gives Select.
    return selectedIndex switch
    {
        1 => UiImageEditorToolMode.Rectangle,
        2 => UiImageEditorToolMode.Ellipse,
        3 => UiImageEditorToolMode.Arrow,
        4 => UiImageEditorToolMode.Pen,
        5 => UiImageEditorToolMode.Text,
        6 => UiImageEditorToolMode.Crop,
        7 => UiImageEditorToolMode.Ruler,
        _ => UiImageEditorToolMode.Select
    };
}

private string GetSelectedImageToolModeLabel()
{
    // The label is the selected item's Content as text. If no ComboBoxItem is selected or its
    // Content is null, "Select / Move" is used.
    return ImageToolModeComboBox?.SelectedItem is ComboBoxItem item
               ? item.Content?.ToString() ?? "Select / Move"
               : "Select / Move";
}

private string GetSelectedImageToolStatusMessage()
{
    // Ruler differs from the fixed messages: it reports the surface's current measurement summary,
    // so the text changes as the ruler is used.
    return GetSelectedImageToolMode() switch
    {
        UiImageEditorToolMode.Select => "Image tool: Select / Move. Click an annotation to move it.",
        UiImageEditorToolMode.Rectangle => "Image tool: Rectangle. Drag to place a rectangle.",
        UiImageEditorToolMode.Ellipse => "Image tool: Ellipse. Drag to place an ellipse.",
        UiImageEditorToolMode.Arrow => "Image tool: Arrow. Drag to draw a direction arrow.",
        UiImageEditorToolMode.Pen => "Image tool: Pen. Drag freely to sketch on the image.",
        UiImageEditorToolMode.Text => "Image tool: Text. Enter text above, then click on the image to place it.",
        UiImageEditorToolMode.Crop => "Image tool: Crop. Drag to define a crop region, then click Apply crop.",
        UiImageEditorToolMode.Ruler => ImageEditorSurface.GetRulerMeasurementSummary(),
        _ => $"Image tool: {GetSelectedImageToolModeLabel()}."
    };
}

private string BuildDefaultTextSavePath(string sourcePath, TextFormatKind formatKind)
{
    // The extension comes from the detected format, so the default name follows the converted
    // content rather than the source file's type.
    var extension = _textTools.GetDefaultExtension(formatKind);
    if (string.IsNullOrWhiteSpace(sourcePath))
    {
        // With no source path the file goes in the process's current directory, with a local-time
        // stamp such as ralvavel-text-20240101-093000 plus the extension.
        return Path.Combine(
            Environment.CurrentDirectory,
            $"ralvavel-text-{DateTime.Now:yyyyMMdd-HHmmss}{extension}");
    }

    // A relative source path is resolved against the current directory. The new name keeps the
    // source folder and base name. For example, /data/report.csv becomes /data/report-converted
    // followed by the format's extension.
    var fullPath = Path.GetFullPath(sourcePath.Trim());
    var directory = Path.GetDirectoryName(fullPath) ?? Environment.CurrentDirectory;
    var fileName = Path.GetFileNameWithoutExtension(fullPath);
    return Path.Combine(directory, $"{fileName}-converted{extension}");
}

private string NormalizeTextSavePath(string path, TextFormatKind formatKind)
{
    if (string.IsNullOrWhiteSpace(path))
    {
        return BuildDefaultTextSavePath(string.Empty, formatKind);
    }

    var fullPath = Path.GetFullPath(path.Trim());
    // An extension typed by the user is kept as given, even if it differs from the format's
    // default. Only a path with no extension gets the default appended, so "out" becomes "out"
    // plus the extension.
    if (!string.IsNullOrWhiteSpace(Path.GetExtension(fullPath)))
    {
        return fullPath;
    }

    return fullPath + _textTools.GetDefaultExtension(formatKind);
}

private static string BuildDefaultImageSavePath(string sourcePath)
{
    if (string.IsNullOrWhiteSpace(sourcePath))
    {
        // Same naming scheme as the text default, but always PNG, since edited images are saved in
        // that format here.
        return Path.Combine(Environment.CurrentDirectory, $"ralvavel-image-{DateTime.Now:yyyyMMdd-HHmmss}.png");
    }

    var fullPath = Path.GetFullPath(sourcePath.Trim());
    var directory = Path.GetDirectoryName(fullPath) ?? Environment.CurrentDirectory;
    var fileName = Path.GetFileNameWithoutExtension(fullPath);
    return Path.Combine(directory, $"{fileName}-edited.png");
}

private static string NormalizeImageSavePath(string path)
{
    if (string.IsNullOrWhiteSpace(path))
    {
        return BuildDefaultImageSavePath(string.Empty);
    }

    // The extension is always replaced with .png: "shot.jpg" becomes "shot.png" and "shot" becomes
    // "shot.png".
    return Path.ChangeExtension(Path.GetFullPath(path.Trim()), ".png");
}

private void OnOpenCameraTools(object? sender, RoutedEventArgs e)
{
    // Tick handlers must be wired before any timer can start. Opening the window is the first
    // point where that is needed.
    EnsureCameraPreviewTimersInitialized();
    ViewModel?.OpenCameraToolsWindow();
    // The refresh is started without being awaited, so the handler returns at once while devices
    // and previews load.
    _ = RefreshCameraDevicesAndPreviewsAsync();
}

private void OnCloseCameraTools(object? sender, RoutedEventArgs e)
{
    // Both timers are stopped before the bitmaps are released, so no later tick starts another
    // refresh after the panel closes.
    _cameraPreviewTimer.Stop();
    _videoPreviewTimer.Stop();
    ClearCameraPreviewBitmaps();
    ViewModel?.CloseCameraToolsWindow();
}

private async void OnRefreshCameraDevices(object? sender, RoutedEventArgs e)
{
    await RefreshCameraDevicesAndPreviewsAsync();
}

private async void OnCameraRefreshPreview(object? sender, RoutedEventArgs e)
{
    await RefreshCameraPreviewAsync();
}

private void OnCameraStartPreview(object? sender, RoutedEventArgs e)
{
    EnsureCameraPreviewTimersInitialized();
    // The timer keeps refreshing periodically. The immediate call shows a frame now instead of
    // waiting for the first tick.
    _cameraPreviewTimer.Start();
    _ = RefreshCameraPreviewAsync();
}

private void OnCameraStopPreview(object? sender, RoutedEventArgs e)
{
    _cameraPreviewTimer.Stop();
}

private async void OnCaptureCameraPhoto(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    var result = await ViewModel.CapturePhotoAsync();
    if (result.IsSuccess)
    {
        // A captured photo is shown in the camera preview through the same bitmap slot, so the
        // previous preview bitmap is disposed.
        UpdatePreviewImage(CameraPreviewImage, result.OutputPath, ref _cameraPreviewBitmap);
    }
}

private void OnViewLastPhoto(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    OpenMediaWithDefaultApp(ViewModel.LastCapturedPhotoPath, isVideo: false);
}

private async void OnVideoRefreshPreview(object? sender, RoutedEventArgs e)
{
    await RefreshVideoPreviewAsync();
}

private void OnVideoStartPreview(object? sender, RoutedEventArgs e)
{
    EnsureCameraPreviewTimersInitialized();
    _videoPreviewTimer.Start();
    _ = RefreshVideoPreviewAsync();
}

private void OnVideoStopPreview(object? sender, RoutedEventArgs e)
{
    _videoPreviewTimer.Stop();
}

private async void OnStartVideoRecording(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    // Both periodic previews are stopped before recording starts. They are not restarted here, so
    // the user starts them again afterwards.
    _cameraPreviewTimer.Stop();
    _videoPreviewTimer.Stop();
    await ViewModel.StartVideoRecordingAsync();
}

private async void OnStopVideoRecording(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    await ViewModel.StopVideoRecordingAsync();
}

private void OnViewLastVideo(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    OpenMediaWithDefaultApp(ViewModel.LastRecordedVideoPath, isVideo: true);
}

private async Task RefreshCameraDevicesAndPreviewsAsync()
{
    if (ViewModel is null)
    {
        return;
    }

    // The device list is refreshed first, because the selected device read next may change as a
    // result.
    await ViewModel.RefreshCameraDevicesAsync();

    // With no camera selected, any previous frames are cleared rather than left on screen.
    // Otherwise the camera preview and the video preview are refreshed one after the other.
    if (ViewModel.SelectedCameraDevice is null)
    {
        ClearCameraPreviewBitmaps();
        return;
    }

    await RefreshCameraPreviewAsync();
    await RefreshVideoPreviewAsync();
}

private async Task RefreshCameraPreviewAsync()
{
    if (ViewModel is null)
    {
        return;
    }

    // A failed capture leaves the last good frame in place. Only a successful result replaces the
    // image.
    var result = await ViewModel.CaptureCameraPreviewAsync();
    if (result.IsSuccess)
    {
        UpdatePreviewImage(CameraPreviewImage, result.OutputPath, ref _cameraPreviewBitmap);
    }
}

private async Task RefreshVideoPreviewAsync()
{
    if (ViewModel is null)
    {
        return;
    }

    var result = await ViewModel.CaptureVideoPreviewAsync();
    if (result.IsSuccess)
    {
        UpdatePreviewImage(VideoPreviewImage, result.OutputPath, ref _videoPreviewBitmap);
    }
}

private void EnsureCameraPreviewTimersInitialized()
{
    // The flag keeps the handlers from being added twice. A second subscription would run two
    // refreshes on every tick.
    if (_cameraPreviewTimersInitialized)
    {
        return;
    }

    _cameraPreviewTimer.Tick += async (_, _) => await RefreshCameraPreviewAsync();
    _videoPreviewTimer.Tick += async (_, _) => await RefreshVideoPreviewAsync();
    _cameraPreviewTimersInitialized = true;
}

private void UpdatePreviewImage(Image target, string path, ref Bitmap? bitmapStorage)
{
    // A missing capture file is ignored, and the previous image stays on screen.
    if (!File.Exists(path))
    {
        return;
    }

    // The stream is closed when the method returns. The bitmap is built from it first.
    using var stream = File.OpenRead(path);
    var bitmap = new Bitmap(stream);
    // The new bitmap is stored and shown before the old one is disposed, so the Image control
    // never points at a disposed bitmap. The caller's field, passed by ref, owns whichever bitmap
    // is current.
    var previousBitmap = bitmapStorage;
    bitmapStorage = bitmap;
    target.Source = bitmap;
    previousBitmap?.Dispose();
}

private void ClearCameraPreviewBitmaps()
{
    // Sources are cleared before disposing, so the controls drop their references first. The
    // fields are then nulled, so a later UpdatePreviewImage does not dispose them again.
    CameraPreviewImage.Source = null;
    VideoPreviewImage.Source = null;
    _cameraPreviewBitmap?.Dispose();
    _videoPreviewBitmap?.Dispose();
    _cameraPreviewBitmap = null;
    _videoPreviewBitmap = null;
}

private void OpenMediaWithDefaultApp(string path, bool isVideo)
{
    if (ViewModel is null)
    {
        return;
    }

    // A blank path or a file that no longer exists gives a message on the matching status line
    // (video or camera) instead of starting a process.
    if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
    {
        var message = isVideo
            ? "There is no recorded video available to open yet."
            : "There is no captured photo available to open yet.";

        if (isVideo)
        {
            ViewModel.VideoStatus = message;
        }
        else
        {
            ViewModel.CameraStatus = message;
        }

        return;
    }

    try
    {
        // UseShellExecute lets the operating system open the file with the app registered for its
        // type, instead of running the path as a program.
        Process.Start(new ProcessStartInfo
        {
            FileName = path,
            UseShellExecute = true
        });

        if (isVideo)
        {
            ViewModel.VideoStatus = $"Opened {path} using the OS default app.";
        }
        else
        {
            ViewModel.CameraStatus = $"Opened {path} using the OS default app.";
        }
    }
    catch (Exception ex) when (ex is InvalidOperationException or Win32Exception or UnauthorizedAccessException)
    {
        if (isVideo)
        {
            ViewModel.VideoStatus = ex.Message;
        }
        else
        {
            ViewModel.CameraStatus = ex.Message;
        }
    }
}

private void OnOpenDailyTools(object? sender, RoutedEventArgs e)
{
    ViewModel?.OpenDailyToolsWindow();
}

private void OnCloseDailyTools(object? sender, RoutedEventArgs e)
{
    ViewModel?.CloseDailyToolsWindow();
}

private async void OnDailyTodoVisibilityChanged(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    // Visibility is saved on every toggle, so each change is stored at once rather than on a
    // separate save.
    await ViewModel.SaveDailyTodoVisibilityAsync();
}

private async void OnDailySaveStandup(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    await ViewModel.SaveSelectedStandupAsync();
}

private async void OnDailyDeleteStandup(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    await ViewModel.DeleteSelectedStandupAsync();
}

private void OnDailyNewStandup(object? sender, RoutedEventArgs e)
{
    ViewModel?.NewStandupDraft();
}

private async void OnDailySaveTodo(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    await ViewModel.SaveSelectedDailyTodoAsync();
}

private async void OnDailyCompleteTodo(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    await ViewModel.CompleteSelectedDailyTodoAsync();
}

private async void OnDailyReopenTodo(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    await ViewModel.ReopenSelectedDailyTodoAsync();
}

private async void OnDailyDeleteTodo(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    await ViewModel.DeleteSelectedDailyTodoAsync();
}

private void OnDailyNewTodo(object? sender, RoutedEventArgs e)
{
    ViewModel?.NewDailyTodoDraft();
}

private void OnOpenFoxHunt(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    ViewModel.OpenFoxHuntWindow();
    // Location A fills in the fox hunt position only when the input is blank, so coordinates the
    // user already typed are not overwritten.
    if (_geoLocationA is { } locationA && string.IsNullOrWhiteSpace(ViewModel.FoxHuntLocationInput))
    {
        ViewModel.UseFoxHuntCoordinate(locationA);
    }
}

private void OnCloseFoxHunt(object? sender, RoutedEventArgs e)
{
    ViewModel?.CloseFoxHuntWindow();
}

private async void OnFoxHuntScanTargets(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    await ViewModel.RefreshFoxHuntTargetsAsync();
}

private async void OnFoxHuntTakeReading(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    await ViewModel.CaptureFoxHuntReadingAsync();
}

private void OnFoxHuntUseGeoLocationA(object? sender, RoutedEventArgs e)
{
    if (ViewModel is null)
    {
        return;
    }

    // Location A exists only after it has been converted in Geo Tools. Otherwise the user is told
    // to convert it or type coordinates.
    if (_geoLocationA is { } coordinate)
    {
        ViewModel.UseFoxHuntCoordinate(coordinate);
    }
    else
    {
        ViewModel.FoxHuntStatus = "Convert Geo Tools Location A first, or enter coordinates manually.";
    }
}

private void OnFoxHuntClearSession(object? sender, RoutedEventArgs e)
{
    ViewModel?.ClearFoxHuntSession();
}

private void UpdateGeoTimeZoneIndicator(GeoCoordinate? coordinate = null)
{
    var nowUtc = DateTimeOffset.UtcNow;
    // With a coordinate, the offset is estimated from longitude. Without one, the device's offset
    // is rounded to whole hours with .NET's default round-half-to-even, so UTC+5:30 (5.5) becomes
    // 6 and UTC+4:30 (4.5) becomes 4.
    var baseOffsetHours = coordinate is { } location
        ? EstimateTimeZoneOffsetHours(location.Longitude)
        : NormalizeTimeZoneOffsetHours((int)Math.Round(TimeZoneInfo.Local.GetUtcOffset(DateTimeOffset.Now).TotalHours));

    GeoTimeZoneSourceText.Text = coordinate is { } point
        ? $"Using an estimated time zone for Location A based on longitude {point.Longitude:F3}."
        : $"Using this device's local time zone: {TimeZoneInfo.Local.DisplayName}.";
    // Each neighbour is wrapped into the supported range, so with a base of +14, "1 zone ahead"
    // shows -12 and "2 zones ahead" shows -11.
    GeoTimeZoneMinusTwoText.Text = BuildGeoTimeZoneLine("2 zones behind", NormalizeTimeZoneOffsetHours(baseOffsetHours - 2), nowUtc);
    GeoTimeZoneMinusOneText.Text = BuildGeoTimeZoneLine("1 zone behind", NormalizeTimeZoneOffsetHours(baseOffsetHours - 1), nowUtc);
    GeoTimeZoneCurrentText.Text = BuildGeoTimeZoneLine(coordinate is null ? "Current zone (device)" : "Current zone", baseOffsetHours, nowUtc);
    GeoTimeZonePlusOneText.Text = BuildGeoTimeZoneLine("1 zone ahead", NormalizeTimeZoneOffsetHours(baseOffsetHours + 1), nowUtc);
    GeoTimeZonePlusTwoText.Text = BuildGeoTimeZoneLine("2 zones ahead", NormalizeTimeZoneOffsetHours(baseOffsetHours + 2), nowUtc);
}

private static string BuildGeoTimeZoneLine(string label, int offsetHours, DateTimeOffset nowUtc)
{
    // ToOffset keeps the same instant and only changes the offset it is shown in, so every line
    // describes the same moment. Day and month names follow the current culture.
    var targetTime = nowUtc.ToOffset(TimeSpan.FromHours(offsetHours));
    return $"{label}: {targetTime:ddd, MMM d yyyy h:mm tt} ({FormatUtcOffset(offsetHours)})";
}

private static int EstimateTimeZoneOffsetHours(double longitude)
{
    // One hour per 15 degrees of longitude, rounded away from zero at the midpoint. For example,
    // longitude 22.5 gives 1.5, which rounds to 2 hours; -7.5 gives -0.5, which rounds to -1. This
    // is a nominal solar offset and ignores real zone borders and daylight saving.
    var roundedHours = (int)Math.Round(longitude / 15d, MidpointRounding.AwayFromZero);
    return NormalizeTimeZoneOffsetHours(roundedHours);
}

private static int NormalizeTimeZoneOffsetHours(int offsetHours)
{
    // Offsets are wrapped into -12 to +14, a span of 27 whole hours. For example, 16 becomes -11
    // and -13 becomes 14.
    while (offsetHours < -12)
    {
        offsetHours += 27;
    }

    while (offsetHours > 14)
    {
        offsetHours -= 27;
    }

    return offsetHours;
}

private static string FormatUtcOffset(int offsetHours)
{
    // Negative values already carry their minus sign, so only zero and positive values get an
    // explicit "+": 0 gives "UTC+0" and -5 gives "UTC-5".
    return offsetHours >= 0
        ? $"UTC+{offsetHours}"
        : $"UTC{offsetHours}";
}

    private void OnOpenMathTools(object? sender, RoutedEventArgs e)
{
    ViewModel?.OpenMathToolsWindow();
    UpdateMathToolsStatus("Use the calculator or choose a geometry helper to calculate dimensions.");
}

private void OnCloseMathTools(object? sender, RoutedEventArgs e)
{
    ViewModel?.CloseMathToolsWindow();
}

private void OnMathCalculatorInput(object? sender, RoutedEventArgs e)
{
    if (sender is not Button button || button.Tag is not string tag)
    {
        return;
    }

    // Each button carries the text it inserts in its Tag. Buttons without a string Tag are
    // ignored, and the text is appended at the end whatever the caret position.
    MathCalculatorDisplayTextBox.Text = (MathCalculatorDisplayTextBox.Text ?? string.Empty) + tag;
    UpdateMathToolsStatus($"Added '{tag}' to the calculator.");
}

private void OnMathCalculatorBackspace(object? sender, RoutedEventArgs e)
{
    var current = MathCalculatorDisplayTextBox.Text ?? string.Empty;
    // Removing from an empty display leaves it empty rather than failing. The ^1 range drops
    // exactly one character.
    MathCalculatorDisplayTextBox.Text = current.Length > 0
        ? current[..^1]
        : string.Empty;
    UpdateMathToolsStatus("Removed the last calculator character.");
}

private void OnMathCalculatorClear(object? sender, RoutedEventArgs e)
{
    MathCalculatorDisplayTextBox.Text = string.Empty;
    UpdateMathToolsStatus("Cleared the calculator.");
}

private void OnMathCalculatorEvaluate(object? sender, RoutedEventArgs e)
{
    try
    {
        // The result replaces the expression, so the next input continues from it. Invalid
        // expressions keep the display as typed and show the error on the status line.
        var result = _mathTools.EvaluateExpression(MathCalculatorDisplayTextBox.Text ?? string.Empty);
        MathCalculatorDisplayTextBox.Text = FormatMathNumber(result);
        UpdateMathToolsStatus($"Calculated result: {MathCalculatorDisplayTextBox.Text}");
    }
    catch (InvalidOperationException ex)
    {
        UpdateMathToolsStatus(ex.Message);
    }
}

private void OnCalculateMathCircle(object? sender, RoutedEventArgs e)
{
    // Parsing reports its own status message, so an invalid radius just returns and leaves the
    // previous results in place.
    if (!TryParsePositiveMathInput(MathCircleRadiusTextBox.Text, "Circle radius", out var radius))
    {
        return;
    }

    try
    {
        var result = _mathTools.CalculateCircle(radius);
        MathCircleDiameterTextBox.Text = FormatMathNumber(result.Diameter);
        MathCircleCircumferenceTextBox.Text = FormatMathNumber(result.Circumference);
        MathCircleAreaTextBox.Text = FormatMathNumber(result.Area);
        UpdateMathToolsStatus("Calculated circle diameter, circumference, and area.");
    }
    catch (InvalidOperationException ex)
    {
        UpdateMathToolsStatus(ex.Message);
    }
}

private void OnCalculateMathRectangle(object? sender, RoutedEventArgs e)
{
    // Evaluation short-circuits, so when the width is invalid the height is not parsed, and the
    // status names the width.
    if (!TryParsePositiveMathInput(MathRectangleWidthTextBox.Text, "Rectangle width", out var width) ||
        !TryParsePositiveMathInput(MathRectangleHeightTextBox.Text, "Rectangle height", out var height))
    {
        return;
    }

    try
    {
        var result = _mathTools.CalculateRectangle(width, height);
        MathRectanglePerimeterTextBox.Text = FormatMathNumber(result.Perimeter);
        MathRectangleAreaTextBox.Text = FormatMathNumber(result.Area);
        MathRectangleDiagonalTextBox.Text = FormatMathNumber(result.Diagonal);
        UpdateMathToolsStatus("Calculated rectangle perimeter, area, and diagonal.");
    }
    catch (InvalidOperationException ex)
    {
        UpdateMathToolsStatus(ex.Message);
    }
}

private void OnCalculateMathRightTriangle(object? sender, RoutedEventArgs e)
{
    // Both legs must be positive numbers. The first invalid one is reported and the other is not
    // checked.
    if (!TryParsePositiveMathInput(MathTriangleSideATextBox.Text, "Triangle side A", out var sideA) ||
        !TryParsePositiveMathInput(MathTriangleSideBTextBox.Text, "Triangle side B", out var sideB))
    {
        return;
    }

    try
    {
        var result = _mathTools.CalculateRightTriangle(sideA, sideB);
        MathTriangleHypotenuseTextBox.Text = FormatMathNumber(result.Hypotenuse);
        MathTrianglePerimeterTextBox.Text = FormatMathNumber(result.Perimeter);
        MathTriangleAreaTextBox.Text = FormatMathNumber(result.Area);
        UpdateMathToolsStatus("Calculated right triangle hypotenuse, perimeter, and area.");
    }
    catch (InvalidOperationException ex)
    {
        UpdateMathToolsStatus(ex.Message);
    }
}

private bool TryParsePositiveMathInput(string? text, string label, out double value)
{
    // The invariant culture is tried first and the user's culture second, so both "1.5" and, where
    // the culture allows, "1,5" are accepted.
    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) &&
        !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
    {
        UpdateMathToolsStatus($"{label} must be a number.");
        return false;
    }

    // "NaN" and values too large for a double can still parse, so these are rejected here together
    // with zero and negatives. All of them get the same "greater than 0" message.
    if (value <= 0 || double.IsInfinity(value) || double.IsNaN(value))
    {
        UpdateMathToolsStatus($"{label} must be greater than 0.");
        return false;
    }

    return true;
}

private void UpdateMathToolsStatus(string message)
{
    // Without a view model the message is dropped, and nothing else is updated.
    if (ViewModel is not null)
    {
        ViewModel.MathToolsStatus = message;
    }
}

/// <summary>
/// Up to twelve decimals, trailing zeros dropped, always with a dot: 2.50 gives "2.5", 5 gives "5"
/// and 1/3 gives "0.333333333333".
/// </summary>
private static string FormatMathNumber(double value) => value.ToString("0.############", CultureInfo.InvariantCulture);

private void OnOpenNetworkChat(object? sender, RoutedEventArgs e)
{
    // Opening and closing only forward to the view model. When no view model is set, nothing
    // happens.
    ViewModel?.OpenNetworkChatWindow();
}

private void OnCloseNetworkChat(object? sender, RoutedEventArgs e)
{
    ViewModel?.CloseNetworkChatWindow();
}
}
