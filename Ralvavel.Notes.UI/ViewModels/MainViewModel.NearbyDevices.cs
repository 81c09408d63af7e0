/*
 * Static formatters that turn nearby-device scan data into display text: byte counts with binary
 * units, a scan summary, signal percentages and coordinate pairs. Most of them return a fixed word
 * when the value is missing.
 */
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.UI.ViewModels;

public sealed partial class MainViewModel
{
    /// <summary>
    /// Divides by 1024 until the value is below 1024 or the unit is TB. For example, 1536 gives
    /// "1.5 KB", 0 gives "0 B", and null or a negative number gives "Unavailable".
    /// </summary>
    private static string FormatBytes(long? bytes)
    {
        if (bytes is null or < 0)
        {
            return "Unavailable";
        }

        string[] units = ["B", "KB", "MB", "GB", "TB"];
        double value = bytes.Value;
        var unitIndex = 0;
        while (value >= 1024 && unitIndex < units.Length - 1)
        {
            value /= 1024;
            unitIndex++;
        }

        return $"{value:0.##} {units[unitIndex]}";
    }

    private static string BuildNearbyDeviceScanOutput(FoxHuntScanResult scanResult, int wifiCount, int bluetoothCount)
        => string.Join(
            Environment.NewLine,
            "Nearby Device Scanner",
            $"Scanned: {scanResult.ScannedUtc.LocalDateTime:g}",
            $"Wi-Fi visible now: {wifiCount}",
            $"Bluetooth visible now: {bluetoothCount}",
            scanResult.Summary);

    /// <summary>
    /// Null reads "Not currently visible" when includeNotVisibleText is set, otherwise
    /// "Unavailable". A value of 75 gives "75%".
    /// </summary>
    private static string FormatSignalStrength(int? signalStrengthPercent, bool includeNotVisibleText)
    {
        if (signalStrengthPercent is null)
        {
            return includeNotVisibleText ? "Not currently visible" : "Unavailable";
        }

        return $"{signalStrengthPercent}%";
    }

    /// <summary>
    /// Both parts print with six decimals, and if either one is null the result is "Unavailable".
    /// </summary>
    private static string FormatCoordinates(double? latitude, double? longitude)
    {
        if (latitude is null || longitude is null)
        {
            return "Unavailable";
        }

        return $"{latitude.Value:F6}, {longitude.Value:F6}";
    }
}
