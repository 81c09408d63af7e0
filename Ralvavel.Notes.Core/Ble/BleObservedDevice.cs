namespace Ralvavel.Notes.Core.Ble;

/// <summary>
/// One device heard over BLE; text fields the radio did not report stay null.
/// </summary>
public sealed class BleObservedDevice
{
    public string DeviceId { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string SignalStrengthLabel { get; set; } = string.Empty;
    public int? SignalStrengthRssiDbm { get; set; }
    public string? Address { get; set; }
    public DateTime? TimeFirstSeen { get; set; }
    public DateTime? TimeLastSeen { get; set; }
    public string? Channel { get; set; }
    public string? SecurityType { get; set; }
    public string? DetectedCoordinates { get; set; }
    public string? RawPayload { get; set; }
}
