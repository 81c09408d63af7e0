/*
 * Mutable record of one tracked signal source, Wi-Fi by default, holding when it was first and
 * last seen, its latest signal reading, and the time and coordinates of its strongest reading; it
 * has no logic, so other code sets every value.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class WifiAccessPointObservation
{
    public string AccessPointId { get; set; } = string.Empty;
    public FoxHuntSourceKind SourceKind { get; set; } = FoxHuntSourceKind.Wifi;
    public string DisplayName { get; set; } = string.Empty;
    public string HardwareAddress { get; set; } = string.Empty;
    public string Ssid { get; set; } = string.Empty;
    public string Bssid { get; set; } = string.Empty;
    /// <summary>
    /// Both seen times default to construction time, each read from the clock separately.
    /// </summary>
    public DateTimeOffset FirstSeenUtc { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset LastSeenUtc { get; set; } = DateTimeOffset.UtcNow;
    public int? CurrentSignalStrengthPercent { get; set; }
    /// <summary>
    /// The strongest reading, its time and its coordinates all start as null until set.
    /// </summary>
    public int? StrongestSignalStrengthPercent { get; set; }
    public DateTimeOffset? StrongestSignalSeenUtc { get; set; }
    public double? StrongestLatitude { get; set; }
    public double? StrongestLongitude { get; set; }
    public string Channel { get; set; } = string.Empty;
    public string Security { get; set; } = string.Empty;
    public string Details { get; set; } = string.Empty;
}
