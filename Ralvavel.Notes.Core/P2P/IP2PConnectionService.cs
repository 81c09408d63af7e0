namespace Ralvavel.Notes.Core.P2P;

/// <summary>
/// The peer-to-peer transport as a head hands it in; each call answers a status text.
/// </summary>
public interface IP2PConnectionService
{
    string SendConnectRequest(string preferredDeviceId = "");
    string IsDeviceIdConnected(string deviceId);
    string RemoveFromConnectedClients(string deviceId);
    string? GetRemoteDeviceId();
    string? GetLocalDeviceId();
    string GetCurrentStatus();
    string? GetRemoteDeviceIdAtIndex(int index);
    string GetPreferredLocalChannel();
}
