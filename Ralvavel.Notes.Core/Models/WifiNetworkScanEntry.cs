/*
 * One network from a single Wi-Fi scan; signal strength is a nullable percentage, null unless set.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class WifiNetworkScanEntry
{
    public string Ssid { get; init; } = string.Empty;
    public string Bssid { get; init; } = string.Empty;
    public int? SignalStrengthPercent { get; init; }
    public string Channel { get; init; } = string.Empty;
    public string Security { get; init; } = string.Empty;
}
