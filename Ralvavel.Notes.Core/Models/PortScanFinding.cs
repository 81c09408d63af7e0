/*
 * One finding from a port scan: target address, host name, port number, service name and the UTC
 * time it was found.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class PortScanFinding
{
    public string TargetAddress { get; init; } = string.Empty;
    public string HostName { get; init; } = string.Empty;
    public int Port { get; init; }
    public string ServiceName { get; init; } = string.Empty;
    public DateTimeOffset FoundUtc { get; init; } = DateTimeOffset.UtcNow;
}
