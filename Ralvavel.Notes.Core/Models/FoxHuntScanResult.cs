/*
 * Result of one scan: the UTC scan time, the candidate targets found, and a summary.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class FoxHuntScanResult
{
    public DateTimeOffset ScannedUtc { get; init; } = DateTimeOffset.UtcNow;
    public List<FoxHuntTargetCandidate> Targets { get; init; } = [];
    public string Summary { get; init; } = string.Empty;
}
