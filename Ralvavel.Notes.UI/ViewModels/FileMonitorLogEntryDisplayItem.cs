/*
 * Init-only log row of four preformatted strings (timestamp, event type, path and details), each
 * empty rather than null by default.
 */
namespace Ralvavel.Notes.UI.ViewModels;

public sealed class FileMonitorLogEntryDisplayItem
{
    public string TimestampText { get; init; } = string.Empty;

    public string EventType { get; init; } = string.Empty;

    public string PathText { get; init; } = string.Empty;

    public string DetailsText { get; init; } = string.Empty;
}
