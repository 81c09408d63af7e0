/*
 * Handles the text tools and encoding tools panes of the main view. Loading fills the regex
 * presets once, then refreshes the preset hint and the detected format, and every edit in the
 * editor refreshes the detected format again. Open reads a file into the editor. Save writes the
 * preferred content to a path taken from the save box or derived from the open path. Find and
 * Replace All run either a regex or a case-insensitive ordinal search over the input text, and
 * Replace All writes its result to the output pane, not the editor. The encoding buttons convert
 * the encoding source box and report through SetEncodingResult.
 */
using System;
using System.IO;
using System.Text;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    private void OnTextRegexPresetComboBoxLoaded(object? sender, RoutedEventArgs e)
    {
        // Loaded runs again when the view is re-attached; the presets are filled only once.
        if (TextRegexPresetComboBox.ItemsSource is null)
        {
            TextRegexPresetComboBox.ItemsSource = _textTools.GetRegexPresets();
        }

        UpdateTextRegexPresetHint();
        UpdateDetectedTextFormat();
    }

    private void OnTextRegexPresetSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        UpdateTextRegexPresetHint();
    }

    private void OnTextToolsEditorTextChanged(object? sender, TextChangedEventArgs e)
    {
        UpdateDetectedTextFormat();
    }

    private async void OnTextOpenFile(object? sender, RoutedEventArgs e)
    {
        var path = (TextOpenPathTextBox.Text ?? string.Empty).Trim();
        // File.Exists is false for an empty path, so a blank box reaches this branch and gets its
        // own prompt instead of a not-found message.
        if (!File.Exists(path))
        {
            UpdateTextToolStatus(path.Length == 0 ? "Enter the path of a file to open first." : $"File not found: {path}");
            return;
        }

        // Only I/O and access errors become a status message, and the editor keeps its current
        // text when reading fails.
        try
        {
            TextToolsEditorTextBox.Text = await File.ReadAllTextAsync(path);
            UpdateTextToolStatus($"Opened {path}.");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            UpdateTextToolStatus($"Could not open {path}: {ex.Message}");
        }
    }

    private async void OnTextSaveFile(object? sender, RoutedEventArgs e)
    {
        var formatKind = GetDetectedTextFormatKind();
        // A blank save box falls back to a default built from the open path; otherwise the typed
        // path is normalized. Both use the detected format kind.
        var path = string.IsNullOrWhiteSpace(TextSavePathTextBox.Text)
            ? BuildDefaultTextSavePath(TextOpenPathTextBox.Text ?? string.Empty, formatKind)
            : NormalizeTextSavePath(TextSavePathTextBox.Text, formatKind);

        try
        {
            await File.WriteAllTextAsync(path, GetPreferredTextSaveContent());
            // Writing the final path back into the box means the next save reuses it instead of
            // deriving a default again.
            TextSavePathTextBox.Text = path;
            UpdateTextToolStatus($"Saved {path}.");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            UpdateTextToolStatus($"Could not save {path}: {ex.Message}");
        }
    }

    /// <summary>
    /// Finds the next match after the current selection, wrapping to the start of the text.
    /// </summary>
    private void OnTextFind(object? sender, RoutedEventArgs e)
    {
        if (!TryGetSearchText(out var searchText))
        {
            return;
        }

        var text = GetTextToolsInputText();
        // Taking the larger of start and end covers a selection made backwards, and the clamp
        // keeps the offset valid if the text got shorter. Example: in "abcabc" with 0–3 selected,
        // the search starts at 3 and selects 3–6. The next Find starts at 6, finds nothing and
        // wraps to 0.
        var from = Math.Min(Math.Max(TextToolsEditorTextBox.SelectionStart, TextToolsEditorTextBox.SelectionEnd), text.Length);
        int start, length;
        if (IsRegexSearchEnabled())
        {
            var regex = TryCreateSearchRegex(searchText);
            if (regex is null)
            {
                return;
            }

            var match = regex.Match(text, from);
            if (!match.Success)
            {
                // The second pass from the start gives the wrap-around, so a match found here may
                // lie before the selection.
                match = regex.Match(text);
            }

            (start, length) = match.Success ? (match.Index, match.Length) : (-1, 0);
        }
        else
        {
            // Plain search ignores case with an ordinal comparison, so the selected length is
            // always the search text's length.
            start = text.IndexOf(searchText, from, StringComparison.OrdinalIgnoreCase);
            if (start < 0)
            {
                start = text.IndexOf(searchText, StringComparison.OrdinalIgnoreCase);
            }

            length = searchText.Length;
        }

        if (start < 0)
        {
            UpdateTextToolStatus($"'{searchText}' was not found.");
            return;
        }

        SelectTextRange(start, length);
        // The status quotes the matched text as it appears in the document, which differs from the
        // search text when case differs or a regex matched.
        UpdateTextToolStatus($"Found '{text.Substring(start, length)}' at position {start}.");
    }

    private void OnTextReplaceAll(object? sender, RoutedEventArgs e)
    {
        if (!TryGetSearchText(out var searchText))
        {
            return;
        }

        var text = GetTextToolsInputText();
        var replacement = TextReplaceTextBox.Text ?? string.Empty;
        int count;
        if (IsRegexSearchEnabled())
        {
            var regex = TryCreateSearchRegex(searchText);
            if (regex is null)
            {
                return;
            }

            // Counting is a separate pass over the same text. Regex.Replace then substitutes each
            // match and expands replacement patterns such as $1.
            count = regex.Matches(text).Count;
            SetTextToolsOutput(regex.Replace(text, replacement));
        }
        else
        {
            count = 0;
            // Each step resumes just past the previous match, so matches are counted without
            // overlap, the same way String.Replace replaces them. For example, "aa" in "aaa"
            // counts once.
            for (var i = text.IndexOf(searchText, StringComparison.OrdinalIgnoreCase); i >= 0;
                 i = text.IndexOf(searchText, i + searchText.Length, StringComparison.OrdinalIgnoreCase))
            {
                count++;
            }

            SetTextToolsOutput(text.Replace(searchText, replacement, StringComparison.OrdinalIgnoreCase));
        }

        UpdateTextToolStatus($"Replaced {count} match(es); the result is in the output pane.");
    }

    private void OnEncodingBase64Encode(object? sender, RoutedEventArgs e)
    {
        // Example: "hi" encodes as "aGk=".
        SetEncodingResult(Convert.ToBase64String(Encoding.UTF8.GetBytes(EncodingSourceTextBox.Text ?? string.Empty)), "Encoded as Base64 (UTF-8).");
    }

    private void OnEncodingBase64Decode(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Surrounding whitespace is trimmed before decoding. Convert.FromBase64String throws
            // FormatException for a bad length or bad characters, and that is caught below.
            var bytes = Convert.FromBase64String((EncodingSourceTextBox.Text ?? string.Empty).Trim());
            // Bytes that are not valid UTF-8 decode to replacement characters rather than failing.
            SetEncodingResult(Encoding.UTF8.GetString(bytes), "Decoded Base64 as UTF-8.");
        }
        catch (FormatException ex)
        {
            EncodingToolStatusText.Text = $"Invalid Base64: {ex.Message}";
        }
    }

    private void OnEncodingUrlEncode(object? sender, RoutedEventArgs e)
    {
        // EscapeDataString encodes a space as %20, not +.
        SetEncodingResult(Uri.EscapeDataString(EncodingSourceTextBox.Text ?? string.Empty), "URL encoded.");
    }

    private void OnEncodingUrlDecode(object? sender, RoutedEventArgs e)
    {
        // A plus sign stays a plus sign here and is not turned into a space.
        SetEncodingResult(Uri.UnescapeDataString(EncodingSourceTextBox.Text ?? string.Empty), "URL decoded.");
    }

    private void SetEncodingResult(string result, string status)
    {
        EncodingResultTextBox.Text = result;
        EncodingToolStatusText.Text = status;
    }
}
