/*
 * Tests the nearby-devices and peer-chat logic of MainViewModel with hand-written fakes in place
 * of the BLE and P2P services. FakeBle returns a settable latest device and a fixed local ID and
 * signal. FakeP2P records the ID passed to SendConnectRequest, and its status and remote ID
 * answers change once that has been called. Create builds the view model directly with a workspace
 * in a unique temporary folder. One test refreshes the device list as the latest device changes
 * and then disappears. The other test handles a peer chat request from the popup.
 */
using Ralvavel.Notes.Core.Ble;
using Ralvavel.Notes.Core.P2P;
using Ralvavel.Notes.Core.Services;
using Ralvavel.Notes.UI.ViewModels;
using Xunit;

namespace RalvavelNotes.Tests.UI;

public class NearbyDevicesTests
{
    private sealed class FakeBle : IBleSignalService
    {
        /// <summary>
        /// The tests change or clear this between refreshes to simulate devices coming and going.
        /// </summary>
        public BleObservedDevice? Latest { get; set; }
        public List<BleObservedDevice> Devices { get; } = [];
        public string? GetLocalDeviceId() => "local-1";
        public string GetLocalSignalStrength() => "-40";
        public BleObservedDevice? GetLatestObservedDevice() => Latest;
        public List<BleObservedDevice> GetObservedDevicesSnapshot() => Devices;
    }

    private sealed class FakeP2P : IP2PConnectionService
    {
        public string? Requested { get; private set; }
        /// <summary>
        /// The ID is stored so that the test can check it and the other members can answer from it.
        /// The return value becomes the chat status.
        /// </summary>
        public string SendConnectRequest(string preferredDeviceId = "") { Requested = preferredDeviceId; return "Requested"; }
        public string IsDeviceIdConnected(string deviceId) => "Connected";
        public string RemoveFromConnectedClients(string deviceId) => "Disconnected";
        public string? GetRemoteDeviceId() => Requested;
        public string? GetLocalDeviceId() => "local-1";
        public string GetCurrentStatus() => Requested is null ? "Disconnected" : "Connected";
        /// <summary>
        /// The "peer-" prefix tells this answer apart from GetRemoteDeviceId, showing which one the
        /// view model uses for its target.
        /// </summary>
        public string? GetRemoteDeviceIdAtIndex(int index) => Requested is null ? null : "peer-" + Requested;
        public string GetPreferredLocalChannel() => BleFrameCodec.DefaultChannel;
    }

    private static MainViewModel Create(FakeBle ble, FakeP2P p2p) =>
        new(NotesWorkspace.CreateDefault(Path.Combine(Path.GetTempPath(), "ralvavel-ble-" + Guid.NewGuid().ToString("N"))), ble, p2p);

    [Fact]
    public void RefreshFillsTheBestDeviceAndKeepsTheSelectedMarker()
    {
        // Only the latest device is set. The snapshot list stays empty, so observed devices come
        // from this device alone.
        var ble = new FakeBle { Latest = new BleObservedDevice { DeviceId = "tag-a", Name = "Tag", SignalStrengthLabel = "-60", Channel = "37", TimeLastSeen = DateTime.Now } };
        var viewModel = Create(ble, new FakeP2P());

        viewModel.RefreshNearbyDevices();
        Assert.Equal("local-1", viewModel.LocalUserId);
        Assert.Equal("tag-a", viewModel.BestDeviceId);
        Assert.Equal("Channel: 37", viewModel.ChannelSummary);
        // With one marker found, the refresh selects it.
        var marker = Assert.Single(viewModel.DetectedMarkers);
        Assert.Same(marker, viewModel.SelectedDetectedMarker);

        ble.Latest.SignalStrengthLabel = "-50";
        viewModel.RefreshNearbyDevices();
        // The selection is compared by DeviceId rather than by reference, so the refresh may
        // replace the marker as long as it keeps the same device selected.
        Assert.Equal(marker.DeviceId, viewModel.SelectedDetectedMarker?.DeviceId);

        ble.Latest = null;
        viewModel.RefreshNearbyDevices();
        // With no latest device, the best ID becomes "None" and the observed list is empty.
        Assert.Equal("None", viewModel.BestDeviceId);
        Assert.Empty(viewModel.ObservedDevices);
    }

    [Fact]
    public void PeerChatRequestSetsTheTargetAndHidesThePopup()
    {
        var p2p = new FakeP2P();
        var viewModel = Create(new FakeBle(), p2p);
        viewModel.ShowConnectRequestPopup("tag-b");
        Assert.True(viewModel.IsConnectRequestPopupVisible);
        // The popup text is the device ID followed by " requested peer chat".
        Assert.Equal("tag-b requested peer chat", viewModel.ConnectRequestPopupText);

        viewModel.HandleStartPeerChatRequested("tag-b");
        Assert.Equal("tag-b", p2p.Requested);
        // The target is "peer-tag-b", the value of GetRemoteDeviceIdAtIndex, and not the raw ID
        // that GetRemoteDeviceId would return.
        Assert.Equal("peer-tag-b", viewModel.TargetUserID);
        Assert.Equal("Requested", viewModel.ChatStatus);
        Assert.False(viewModel.IsConnectRequestPopupVisible);
        Assert.True(viewModel.IsChatWindowVisible);
    }
}
