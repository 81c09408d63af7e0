/*
 * Records one connectivity check: when it ran in UTC, the target, status, resolved address,
 * success flag and message.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class ConnectivityMonitorResult
{
    public DateTimeOffset CheckedUtc { get; init; }
    public string Target { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public string Address { get; init; } = string.Empty;
    public bool IsSuccess { get; init; }
    /// <summary>
    /// Nullable, so a check can be recorded without a round-trip time.
    /// </summary>
    public long? RoundtripMilliseconds { get; init; }
    public string Message { get; init; } = string.Empty;
}
