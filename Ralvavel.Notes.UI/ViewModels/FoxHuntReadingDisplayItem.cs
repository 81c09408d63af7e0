/*
 * Init-only reading row: capture time plus preformatted coordinate and signal strings, both
 * defaulting to empty.
 */
using System;

namespace Ralvavel.Notes.UI.ViewModels;

public sealed class FoxHuntReadingDisplayItem
{
    public DateTimeOffset CapturedAt { get; init; }

    public string CoordinateText { get; init; } = string.Empty;

    public string SignalText { get; init; } = string.Empty;
}
