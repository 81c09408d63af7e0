/*
 * Describes one target seen in a scan: identifier, name, source kind, hardware address, last-seen
 * time and details.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class FoxHuntTargetCandidate
{
    public string TargetId { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public FoxHuntSourceKind SourceKind { get; init; }
    public string HardwareAddress { get; init; } = string.Empty;
    /// <summary>
    /// Nullable, so a candidate can be listed without a current strength reading.
    /// </summary>
    public int? CurrentSignalStrengthPercent { get; init; }
    public DateTimeOffset LastSeenUtc { get; init; } = DateTimeOffset.UtcNow;
    public string Details { get; init; } = string.Empty;
}
