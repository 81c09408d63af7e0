/*
 * One file monitoring event, derived from EventArgs so it can serve as an event argument; its
 * timestamp defaults to creation time.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class FileMonitorEventRecord : EventArgs
{
    public DateTimeOffset OccurredUtc { get; init; } = DateTimeOffset.UtcNow;
    public string EventType { get; init; } = string.Empty;
    public string FullPath { get; init; } = string.Empty;
    public string Details { get; init; } = string.Empty;
}
