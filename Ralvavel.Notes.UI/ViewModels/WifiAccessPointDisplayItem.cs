/*
 * Holds one observed Wi-Fi or Bluetooth device's values for its card. All properties are
 * init-only, so an item is fixed once built, and text defaults to empty.
 */
namespace Ralvavel.Notes.UI.ViewModels;

/// <summary>
/// One Wi-Fi or Bluetooth sighting as the observed-device card shows it.
/// </summary>
public sealed class WifiAccessPointDisplayItem
{
    public string DisplayName { get; init; } = string.Empty;

    public string DeviceId { get; init; } = string.Empty;

    public string Address { get; init; } = string.Empty;

    public bool IsVisibleNow { get; init; }

    /// <summary>
    /// Signal strengths are kept as text, ready to show.
    /// </summary>
    public string CurrentSignal { get; init; } = string.Empty;

    public string StrongestSignal { get; init; } = string.Empty;

    /// <summary>
    /// If left unset, these stay at DateTime.MinValue.
    /// </summary>
    public DateTime TimeFirstSeen { get; init; }

    public DateTime TimeLastSeen { get; init; }

    public string Channel { get; init; } = string.Empty;

    public string Security { get; init; } = string.Empty;

    public string StrongestCoordinates { get; init; } = string.Empty;

    public string RawPayload { get; init; } = string.Empty;
}
