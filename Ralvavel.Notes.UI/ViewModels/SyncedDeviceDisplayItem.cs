/*
 * Holds one synced device's values for its card. Every property is init-only, so an item cannot
 * change after it is built, and text properties default to empty rather than null.
 */
namespace Ralvavel.Notes.UI.ViewModels;

/// <summary>
/// One synced device as its card shows it; sizes are preformatted text.
/// </summary>
public sealed class SyncedDeviceDisplayItem
{
    public string DeviceName { get; init; } = string.Empty;

    public string Platform { get; init; } = string.Empty;

    public bool IsFromThisDevice { get; init; }

    /// <summary>
    /// If left unset, both times stay at DateTime.MinValue, unlike the text properties, which
    /// default to empty.
    /// </summary>
    public DateTime DeviceFirstSeen { get; init; }

    public DateTime DeviceLastSeen { get; init; }

    public string DeviceIpAddress { get; init; } = string.Empty;

    public string DeviceUsername { get; init; } = string.Empty;

    public string DeviceGpsCoordinates { get; init; } = string.Empty;

    /// <summary>
    /// Drive and memory figures are text here, so the card shows them as given, without any unit
    /// conversion.
    /// </summary>
    public string DeviceDriveUsedDisplay { get; init; } = string.Empty;

    public string DeviceDriveFreeDisplay { get; init; } = string.Empty;

    public string DeviceMemoryInUseDisplay { get; init; } = string.Empty;

    public string DeviceMemoryAvailableDisplay { get; init; } = string.Empty;

    public string DeviceSourceSummary { get; init; } = string.Empty;
}
