/*
 * Mutable record of a synced device: its identity, platform, first and last seen times, and
 * optional machine details.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class SyncedDevice
{
    public string DeviceId { get; set; } = string.Empty;
    public string DeviceName { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public DateTimeOffset FirstSeenUtc { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset LastSeenUtc { get; set; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Text fields default to "Unavailable" rather than empty, while the four byte counts use null
    /// when no value is known.
    /// </summary>
    public string IpAddress { get; set; } = "Unavailable";
    public string UserAccount { get; set; } = "Unavailable";
    public string LastKnownCoordinates { get; set; } = "Unavailable";
    public long? DriveFreeBytes { get; set; }
    public long? DriveUsedBytes { get; set; }
    public long? RamInUseBytes { get; set; }
    public long? RamAvailableBytes { get; set; }
}
