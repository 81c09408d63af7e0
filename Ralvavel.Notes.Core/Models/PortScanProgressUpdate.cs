/*
 * Progress snapshot for a port scan: current target and port, attempts completed out of total,
 * status text, completion flag and an optional finding.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class PortScanProgressUpdate
{
    public string CurrentTarget { get; init; } = string.Empty;
    public int CurrentPort { get; init; }
    public int CompletedAttempts { get; init; }
    public int TotalAttempts { get; init; }
    public bool IsCompleted { get; init; }
    public string Status { get; init; } = string.Empty;
    public PortScanFinding? Finding { get; init; }
}
