/*
 * State of a port scan: its inputs, the expanded target and port lists, findings so far, and
 * progress fields that can change after construction.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class PortScanSessionState
{
    public string TargetInput { get; init; } = string.Empty;
    public PortScanType ScanType { get; init; }
    public int RangeStartPort { get; init; }
    public int RangeEndPort { get; init; }
    /// <summary>
    /// Defaults to 700 milliseconds unless set.
    /// </summary>
    public int TimeoutMilliseconds { get; init; } = 700;
    public List<string> Targets { get; init; } = [];
    public List<int> Ports { get; init; } = [];
    public List<PortScanFinding> Findings { get; init; } = [];
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
    public DateTimeOffset ExportedUtc { get; set; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Settable indexes into Targets and Ports; with CompletedAttempts, IsCompleted and LastStatus
    /// they can change, while the input fields stay init-only.
    /// </summary>
    public int NextTargetIndex { get; set; }
    public int NextPortIndex { get; set; }
    public int CompletedAttempts { get; set; }
    public bool IsCompleted { get; set; }
    public string LastStatus { get; set; } = string.Empty;
}
