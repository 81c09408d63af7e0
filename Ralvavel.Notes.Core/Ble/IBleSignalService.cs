namespace Ralvavel.Notes.Core.Ble;

/// <summary>
/// The BLE radio as a head hands it in; hosts without BLE hand in a no-op service.
/// </summary>
public interface IBleSignalService
{
    string? GetLocalDeviceId();
    string GetLocalSignalStrength();
    BleObservedDevice? GetLatestObservedDevice();
    List<BleObservedDevice> GetObservedDevicesSnapshot();
}
