/*
 * Result of one Wi-Fi scan: the networks seen, when, and an optional position; without
 * coordinates, LocationDetails says GPS was unavailable.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class WifiScanResult
{
    public DateTimeOffset ScannedUtc { get; init; } = DateTimeOffset.UtcNow;
    public double? Latitude { get; init; }
    public double? Longitude { get; init; }
    public List<WifiNetworkScanEntry> Networks { get; init; } = [];
    public string ScannerDetails { get; init; } = string.Empty;
    public string LocationDetails { get; init; } = "GPS location was not available for this scan.";
}
