/*
 * Holds the state behind the main screen: text properties for the local device, the most recently
 * observed BLE device and the peer chat, and collections for the chat log, the observed devices
 * and the detected markers. RefreshNearbyDevices polls the BLE and P2P services, rewrites the
 * best-device fields and summary strings, and rebuilds ObservedDevices and DetectedMarkers only
 * when one of the compared values changed. UpdateObservedDevices and UpdateFromDetectedMarkers let
 * callers edit the device list or steer the selection, keeping SelectedDetectedMarker on a
 * matching device id where one exists. The connect-request and peer-chat methods toggle the popup
 * and chat-window flags and ask the P2P service to connect. Do-nothing service implementations
 * with fixed return values and the popup event arguments sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralvavel.Notes.Core.Ble;
using Ralvavel.Notes.Core.P2P;
using Ralvavel.Notes.Core.Services;

namespace Ralvavel.Notes.UI.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Both services are required, and a null for either throws ArgumentNullException before
        /// InitializeFileTools runs.
        /// </summary>
        public MainViewModel(
            NotesWorkspace workspace,
            IBleSignalService bleSignalService,
            IP2PConnectionService p2PConnectionService
        )
        {
            _workspace = workspace;
            _bleSignalService = bleSignalService ?? throw new ArgumentNullException(nameof(bleSignalService));
            _p2PConnectionService = p2PConnectionService
                ?? throw new ArgumentNullException(nameof(p2PConnectionService));
            // Runs last, so the workspace and both services are already stored when it is called.
            InitializeFileTools();
        }

        /// <summary>
        /// "Unknown" is the starting value, and RefreshNearbyDevices puts it back when the BLE
        /// service reports no local id.
        /// </summary>
        private string _localUserId = "Unknown";
        public string LocalUserId
        {
            get => _localUserId;
            set => SetProperty(ref _localUserId, value);
        }

        private string _localSignal = "Unknown";
        public string LocalSignal
        {
            get => _localSignal;
            set => SetProperty(ref _localSignal, value);
        }

        /// <summary>
        /// The BestDevice* fields mirror GetLatestObservedDevice. Their placeholders ("None",
        /// "Unknown", "--") are the same values RefreshNearbyDevices writes back when no device is
        /// observed, so a refresh with nothing seen does not count as a change.
        /// </summary>
        private string _bestDeviceId = "None";
        public string BestDeviceId
        {
            get => _bestDeviceId;
            set => SetProperty(ref _bestDeviceId, value);
        }

        private string _bestDeviceSignal = "Unknown";
        public string BestDeviceSignal
        {
            get => _bestDeviceSignal;
            set => SetProperty(ref _bestDeviceSignal, value);
        }

        private string _bestDeviceAddress = "--";
        public string BestDeviceAddress
        {
            get => _bestDeviceAddress;
            set => SetProperty(ref _bestDeviceAddress, value);
        }

        private string _bestDeviceTimeFirstSeen = "--";
        public string BestDeviceTimeFirstSeen
        {
            get => _bestDeviceTimeFirstSeen;
            set => SetProperty(ref _bestDeviceTimeFirstSeen, value);
        }

        private string _bestDeviceTimeLastSeen = "--";
        public string BestDeviceTimeLastSeen
        {
            get => _bestDeviceTimeLastSeen;
            set => SetProperty(ref _bestDeviceTimeLastSeen, value);
        }

        private string _bestDeviceChannel = "--";
        public string BestDeviceChannel
        {
            get => _bestDeviceChannel;
            set => SetProperty(ref _bestDeviceChannel, value);
        }

        private string _bestDeviceSecurity = "--";
        public string BestDeviceSecurity
        {
            get => _bestDeviceSecurity;
            set => SetProperty(ref _bestDeviceSecurity, value);
        }

        private string _bestDeviceDetectedCoordinates = "--";
        public string BestDeviceDetectedCoordinates
        {
            get => _bestDeviceDetectedCoordinates;
            set => SetProperty(ref _bestDeviceDetectedCoordinates, value);
        }

        private string _bestDeviceRawPayload = "--";
        public string BestDeviceRawPayload
        {
            get => _bestDeviceRawPayload;
            set => SetProperty(ref _bestDeviceRawPayload, value);
        }

        /// <summary>
        /// ChatStatus and ChatRemoteUserId are overwritten on every refresh but are left out of the
        /// change check that decides whether the lists are rebuilt.
        /// </summary>
        private string _chatStatus = "Disconnected";
        public string ChatStatus
        {
            get => _chatStatus;
            set => SetProperty(ref _chatStatus, value);
        }

        private string _chatRemoteUserId = "None";
        public string ChatRemoteUserId
        {
            get => _chatRemoteUserId;
            set => SetProperty(ref _chatRemoteUserId, value);
        }

        /// <summary>
        /// IsConnectRequestPopupVisible is set by ShowConnectRequestPopup and cleared by
        /// HideConnectRequestPopup and by HandleStartPeerChatRequested.
        /// </summary>
        private bool _isConnectRequestPopupVisible;
        public bool IsConnectRequestPopupVisible
        {
            get => _isConnectRequestPopupVisible;
            set => SetProperty(ref _isConnectRequestPopupVisible, value);
        }

        private string _connectRequestPopupText = string.Empty;
        public string ConnectRequestPopupText
        {
            get => _connectRequestPopupText;
            set => SetProperty(ref _connectRequestPopupText, value);
        }

        /// <summary>
        /// Set to true when the user starts a peer chat, and not cleared anywhere in this class.
        /// </summary>
        private bool _isChatWindowVisible;
        public bool IsChatWindowVisible
        {
            get => _isChatWindowVisible;
            set => SetProperty(ref _isChatWindowVisible, value);
        }

        /// <summary>
        /// These expansion flags start open and are not changed by this class.
        /// </summary>
        private bool _isProximitySectionExpanded = true;
        public bool IsProximitySectionExpanded
        {
            get => _isProximitySectionExpanded;
            set => SetProperty(ref _isProximitySectionExpanded, value);
        }

        private bool _isProximityListExpanded = true;
        public bool IsProximityListExpanded
        {
            get => _isProximityListExpanded;
            set => SetProperty(ref _isProximityListExpanded, value);
        }

        private bool _isChatLogExpanded = true;
        public bool IsChatLogExpanded
        {
            get => _isChatLogExpanded;
            set => SetProperty(ref _isChatLogExpanded, value);
        }

        /// <summary>
        /// The *Summary strings are prefixed labels that RefreshNearbyDevices rebuilds from the
        /// best-device fields on every call, e.g. LocalSignal "-60" gives "Current signal: -60".
        /// </summary>
        private string _signalSummary = "Current signal: Unknown";
        public string SignalSummary
        {
            get => _signalSummary;
            set => SetProperty(ref _signalSummary, value);
        }

        private string _strongestSummary = "Strongest signal: Unknown";
        public string StrongestSummary
        {
            get => _strongestSummary;
            set => SetProperty(ref _strongestSummary, value);
        }

        private string _firstSeenSummary = "First seen: --";
        public string FirstSeenSummary
        {
            get => _firstSeenSummary;
            set => SetProperty(ref _firstSeenSummary, value);
        }

        private string _lastSeenSummary = "Last seen: --";
        public string LastSeenSummary
        {
            get => _lastSeenSummary;
            set => SetProperty(ref _lastSeenSummary, value);
        }

        private string _channelSummary = "Channel: --";
        public string ChannelSummary
        {
            get => _channelSummary;
            set => SetProperty(ref _channelSummary, value);
        }

        private string _securitySummary = "Security: --";
        public string SecuritySummary
        {
            get => _securitySummary;
            set => SetProperty(ref _securitySummary, value);
        }

        private string _sharedCoordinatesSummary = "Shared coordinates: --";
        public string SharedCoordinatesSummary
        {
            get => _sharedCoordinatesSummary;
            set => SetProperty(ref _sharedCoordinatesSummary, value);
        }

        /// <summary>
        /// Each entry has the form "sender: text", as written by AddChatMessage.
        /// </summary>
        public ObservableCollection<string> ChatLog { get; } = new ObservableCollection<string>();
        /// <summary>
        /// After RefreshNearbyDevices this holds at most one entry, the local device card, while
        /// callers of UpdateObservedDevices may fill it freely.
        /// </summary>
        public ObservableCollection<BleObservedDevice> ObservedDevices { get; } =
            new ObservableCollection<BleObservedDevice>();

        /// <summary>
        /// The selected marker can be an instance that is not in DetectedMarkers, since
        /// UpdateFromDetectedMarkers may build one on the fly.
        /// </summary>
        private DetectedMarkerListItemModel? _selectedDetectedMarker;
        public DetectedMarkerListItemModel? SelectedDetectedMarker
        {
            get => _selectedDetectedMarker;
            set => SetProperty(ref _selectedDetectedMarker, value);
        }
        public ObservableCollection<DetectedMarkerListItemModel> DetectedMarkers { get; } =
            new ObservableCollection<DetectedMarkerListItemModel>();

        /// <summary>
        /// Each resolver maps the current selection's device id to a device id to select. The
        /// first non-null resolver whose result is not "None" (any casing) wins, and the loop
        /// stops there; a null result counts as "None". If none qualifies, the selection is left as
        /// it was.
        /// </summary>
        public void UpdateFromDetectedMarkers(params Func<string, string>[] deviceIdResolvers)
        {
            // The snapshot is taken before the loop and is used only to label a marker when the
            // chosen id is not already listed.
            List<BleObservedDevice> snapshot = _bleSignalService.GetObservedDevicesSnapshot();
            // Null when nothing is selected, and each resolver receives it as is.
            string currentSelectedDeviceId = SelectedDetectedMarker?.DeviceId;

            foreach (var resolver in deviceIdResolvers)
            {
                if (resolver == null)
                    continue;

                string selectedDeviceId = resolver(currentSelectedDeviceId) ?? "None";
                if (!string.Equals(selectedDeviceId, "None", StringComparison.OrdinalIgnoreCase))
                {
                    // An existing marker with the same id (ignoring case) is reused. Otherwise a
                    // new marker is created and selected without being added to DetectedMarkers.
                    // Its label comes from the matching snapshot device, or is "Unknown" when the
                    // snapshot has no such id.
                    SelectedDetectedMarker =
                        DetectedMarkers.FirstOrDefault(item => string.Equals(
                            item.DeviceId,
                            selectedDeviceId,
                            StringComparison.OrdinalIgnoreCase
                        ))
                        ??
                        new DetectedMarkerListItemModel(
                            FormatMarkerLabel(snapshot.FirstOrDefault(device => string.Equals(
                                device.DeviceId,
                                selectedDeviceId,
                                StringComparison.OrdinalIgnoreCase
                            ))),
                            selectedDeviceId
                        );
                    // Later resolvers are not called once one has produced a usable id.
                    break;
                }
            }
        }

        /// <summary>
        /// Lets a caller edit ObservedDevices directly and then rebuilds the markers from the
        /// edited list. A null updater throws before anything changes.
        /// </summary>
        public void UpdateObservedDevices(
            Action<ObservableCollection<BleObservedDevice>> updater
        )
        {
            if (updater == null)
                throw new ArgumentNullException(nameof(updater));

            // The selected id is read before the updater runs so the selection can be restored by
            // id afterwards, even though ApplyObservedDevices replaces every marker object.
            string currentSelectedDeviceId = SelectedDetectedMarker?.DeviceId;
            updater(ObservedDevices);
            ApplyObservedDevices(ObservedDevices, currentSelectedDeviceId);
        }

        /// <summary>
        /// Replaces the observed-device list with a single card for the local device, built from
        /// the summary strings. When selectedDevice is null the list is left empty. The device
        /// itself only decides whether the card appears; none of its fields are read here.
        /// </summary>
        private void SynchronizeObservedDevices(
            BleObservedDevice? selectedDevice,
            string signalSummary,
            string strongestSummary,
            string firstSeenSummary,
            string lastSeenSummary,
            string channelSummary,
            string securitySummary,
            string sharedCoordinatesSummary
        )
        {
            ObservedDevices.Clear();

            if (selectedDevice is not null)
            {
                // The card carries the local device id, or "Local" when the service reports none,
                // not the id of the observed device.
                ObservedDevices.Add(BuildObservedDevice(
                    _bleSignalService.GetLocalDeviceId() ?? "Local",
                    signalSummary,
                    strongestSummary,
                    firstSeenSummary,
                    lastSeenSummary,
                    channelSummary,
                    securitySummary,
                    sharedCoordinatesSummary
                ));
            }
        }

        /// <summary>
        /// The local device's card: the summary strings stand in the fields the card shows.
        /// </summary>
        private static BleObservedDevice BuildObservedDevice(
            string deviceId,
            string signalSummary,
            string strongestSummary,
            string firstSeenSummary,
            string lastSeenSummary,
            string channelSummary,
            string securitySummary,
            string sharedCoordinatesSummary
        )
        {
            // RawPayload joins the three remaining summaries with " | ", e.g. "Strongest signal:
            // -60 | First seen: 1/2/2024 3:04 PM | Last seen: --".
            return new BleObservedDevice
            {
                DeviceId = deviceId,
                Name = "This device",
                SignalStrengthLabel = signalSummary,
                Channel = channelSummary,
                SecurityType = securitySummary,
                DetectedCoordinates = sharedCoordinatesSummary,
                RawPayload = $"{strongestSummary} | {firstSeenSummary} | {lastSeenSummary}"
            };
        }

        private string? _currentUserId = null;
        public string? CurrentUserID
        {
            get => _currentUserId;
            set => SetProperty(ref _currentUserId, value);
        }

        /// <summary>
        /// TargetUserID is the fallback target in HandleStartPeerChatRequested and is overwritten
        /// there by the P2P service's first remote id.
        /// </summary>
        private string? _targetUserId = null;
        public string? TargetUserID
        {
            get => _targetUserId;
            set => SetProperty(ref _targetUserId, value);
        }

        private readonly IBleSignalService _bleSignalService;
        private readonly IP2PConnectionService _p2PConnectionService;
        /// <summary>
        /// Exposes the injected BLE service to callers outside the view model.
        /// </summary>
        public IBleSignalService BleSignalService => _bleSignalService;

        /// <summary>
        /// Rebuilds DetectedMarkers from the given devices in their given order, then selects the
        /// marker whose id matches the preferred id, ignoring case. It falls back to the first
        /// marker, or to null when the list is empty. A null preferred id never matches, because
        /// marker ids are never null.
        /// </summary>
        private void ApplyObservedDevices(
            IEnumerable<BleObservedDevice>? observedDevices,
            string? preferredSelectedDeviceId
        )
        {
            // Copying to a list first means a null source just produces an empty marker list.
            List<BleObservedDevice> devices = observedDevices?.ToList() ?? new List<BleObservedDevice>();
            DetectedMarkers.Clear();
            foreach (BleObservedDevice device in devices)
            {
                DetectedMarkers.Add(new DetectedMarkerListItemModel(
                    FormatMarkerLabel(device),
                    device.DeviceId
                ));
            }

            SelectedDetectedMarker = DetectedMarkers.FirstOrDefault(item => string.Equals(
                item.DeviceId,
                preferredSelectedDeviceId,
                StringComparison.OrdinalIgnoreCase
            )) ?? DetectedMarkers.FirstOrDefault();
        }

        /// <summary>
        /// Polls both services, updates every displayed field, and rebuilds the device and marker
        /// lists only when at least one BLE-related value differs from its previous value.
        /// </summary>
        public void RefreshNearbyDevices()
        {
            // The old values are captured before any property is reassigned, so the comparison
            // below sees the state from before this refresh.
            string previousLocalUserId = LocalUserId;
            string previousLocalSignal = LocalSignal;
            string previousBestDeviceId = BestDeviceId;
            string previousBestDeviceSignal = BestDeviceSignal;
            string previousBestDeviceAddress = BestDeviceAddress;
            string previousBestDeviceTimeFirstSeen = BestDeviceTimeFirstSeen;
            string previousBestDeviceTimeLastSeen = BestDeviceTimeLastSeen;
            string previousBestDeviceChannel = BestDeviceChannel;
            string previousBestDeviceSecurity = BestDeviceSecurity;
            string previousBestDeviceDetectedCoordinates = BestDeviceDetectedCoordinates;
            string previousBestDeviceRawPayload = BestDeviceRawPayload;

            string newLocalUserId = _bleSignalService.GetLocalDeviceId() ?? "Unknown";
            LocalUserId = newLocalUserId;
            LocalSignal = _bleSignalService.GetLocalSignalStrength();

            // A null result resets every best-device field to its placeholder.
            BleObservedDevice? latestDevice = _bleSignalService.GetLatestObservedDevice();
            if (latestDevice is not null)
            {
                BestDeviceId = latestDevice.DeviceId;
                BestDeviceSignal = latestDevice.SignalStrengthLabel;
                BestDeviceAddress = latestDevice.Address ?? "--";
                // The "g" format is the .NET general date and short time pattern for the current
                // culture, and a missing time shows as "--".
                BestDeviceTimeFirstSeen = latestDevice.TimeFirstSeen?.ToString("g") ?? "--";
                BestDeviceTimeLastSeen = latestDevice.TimeLastSeen?.ToString("g") ?? "--";
                BestDeviceChannel = latestDevice.Channel ?? "--";
                BestDeviceSecurity = latestDevice.SecurityType ?? "--";
                BestDeviceDetectedCoordinates = latestDevice.DetectedCoordinates ?? "--";
                BestDeviceRawPayload = latestDevice.RawPayload ?? "--";
            }
            else
            {
                BestDeviceId = "None";
                BestDeviceSignal = "Unknown";
                BestDeviceAddress = "--";
                BestDeviceTimeFirstSeen = "--";
                BestDeviceTimeLastSeen = "--";
                BestDeviceChannel = "--";
                BestDeviceSecurity = "--";
                BestDeviceDetectedCoordinates = "--";
                BestDeviceRawPayload = "--";
            }

            ChatStatus = _p2PConnectionService.GetCurrentStatus();
            ChatRemoteUserId = _p2PConnectionService.GetRemoteDeviceId() ?? "None";

            // The comparison is ordinal and case-sensitive, so a change in casing alone counts as
            // a change. Local ids compare against newLocalUserId, which already has the "Unknown"
            // fallback applied.
            bool signalChanged =
                !string.Equals(previousLocalUserId, newLocalUserId, StringComparison.Ordinal) ||
                !string.Equals(previousLocalSignal, LocalSignal, StringComparison.Ordinal) ||
                !string.Equals(previousBestDeviceId, BestDeviceId, StringComparison.Ordinal) ||
                !string.Equals(previousBestDeviceSignal, BestDeviceSignal, StringComparison.Ordinal) ||
                !string.Equals(previousBestDeviceAddress, BestDeviceAddress, StringComparison.Ordinal) ||
                !string.Equals(previousBestDeviceTimeFirstSeen, BestDeviceTimeFirstSeen, StringComparison.Ordinal) ||
                !string.Equals(previousBestDeviceTimeLastSeen, BestDeviceTimeLastSeen, StringComparison.Ordinal) ||
                !string.Equals(previousBestDeviceChannel, BestDeviceChannel, StringComparison.Ordinal) ||
                !string.Equals(previousBestDeviceSecurity, BestDeviceSecurity, StringComparison.Ordinal) ||
                !string.Equals(previousBestDeviceDetectedCoordinates, BestDeviceDetectedCoordinates, StringComparison.Ordinal) ||
                !string.Equals(previousBestDeviceRawPayload, BestDeviceRawPayload, StringComparison.Ordinal);

            // Summaries are always rewritten, even when nothing changed, so they match the fields
            // after every call.
            SignalSummary = $"Current signal: {LocalSignal}";
            StrongestSummary = $"Strongest signal: {BestDeviceSignal}";
            FirstSeenSummary = $"First seen: {BestDeviceTimeFirstSeen}";
            LastSeenSummary = $"Last seen: {BestDeviceTimeLastSeen}";
            ChannelSummary = $"Channel: {BestDeviceChannel}";
            SecuritySummary = $"Security: {BestDeviceSecurity}";
            SharedCoordinatesSummary = $"Shared coordinates: {BestDeviceDetectedCoordinates}";

            if (signalChanged)
            {
                // The freshly built summary properties are passed in, so the local card reflects
                // this refresh.
                SynchronizeObservedDevices(
                    latestDevice,
                    SignalSummary,
                    StrongestSummary,
                    FirstSeenSummary,
                    LastSeenSummary,
                    ChannelSummary,
                    SecuritySummary,
                    SharedCoordinatesSummary
                );
                // Markers are rebuilt here from ObservedDevices rather than through
                // ApplyObservedDevices, so the selection is not re-resolved by id.
                DetectedMarkers.Clear();
                // Order is most recent last-seen time first, then the strongest RSSI, then the id
                // ignoring case. A missing time or RSSI sorts last because it is mapped to the
                // smallest possible value.
                foreach (var device in ObservedDevices
                    .OrderByDescending(d => d.TimeLastSeen ?? DateTime.MinValue)
                    .ThenByDescending(d => d.SignalStrengthRssiDbm ?? int.MinValue)
                    .ThenBy(d => d.DeviceId, StringComparer.OrdinalIgnoreCase))
                {
                    DetectedMarkers.Add(new DetectedMarkerListItemModel(
                        FormatMarkerLabel(device),
                        device.DeviceId
                    ));
                }

                if (latestDevice is not null)
                {
                    // An existing selection is kept. Only when none is set does the first marker
                    // become selected, and with no latest device the selection is left untouched.
                    SelectedDetectedMarker ??= DetectedMarkers.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        public string GetDeviceOrDefault(string deviceId)
        {
            return deviceId;
        }

        public event EventHandler<ConnectRequestPopupEventArgs>? ConnectRequestPopupRequested;

        public void AddChatMessage(string from, string message)
        {
            ChatLog.Add($"{from}: {message}");
        }

        /// <summary>
        /// The popup text uses "Unknown" for a null or blank id, but the event arguments receive
        /// the id exactly as passed.
        /// </summary>
        public void ShowConnectRequestPopup(string remoteDeviceId)
        {
            string remoteLabel = string.IsNullOrWhiteSpace(remoteDeviceId) ? "Unknown" : remoteDeviceId;
            ConnectRequestPopupText = $"{remoteLabel} requested peer chat";
            IsConnectRequestPopupVisible = true;
            // Handlers run after the visible flag and text are set, so they see the popup state
            // already updated.
            ConnectRequestPopupRequested?.Invoke(
                this,
                new ConnectRequestPopupEventArgs(remoteDeviceId, ConnectRequestPopupText)
            );
        }

        public void HideConnectRequestPopup()
        {
            IsConnectRequestPopupVisible = false;
        }

        /// <summary>
        /// The target is the explicit id, then TargetUserID, then an empty string. The status
        /// returned by the connect request becomes ChatStatus.
        /// </summary>
        public void HandleStartPeerChatRequested(string? selectedDeviceId = null)
        {
            IsChatWindowVisible = true;
            string preferredDeviceId = selectedDeviceId ?? TargetUserID ?? string.Empty;
            ChatStatus = _p2PConnectionService.SendConnectRequest(preferredDeviceId);
            // After the request, the first remote id the service reports replaces TargetUserID. A
            // null or blank id leaves the previous target in place.
            string? remoteDeviceId = _p2PConnectionService.GetRemoteDeviceIdAtIndex(0);
            if (!string.IsNullOrWhiteSpace(remoteDeviceId))
            {
                TargetUserID = remoteDeviceId;
            }

            // Any open connect-request popup is closed once a chat is started.
            HideConnectRequestPopup();
        }

        /// <summary>
        /// Builds a marker label from the name, id and signal, treating blank values as missing.
        /// For example, name "Tag", id "A1" and signal "-60" give "Tag (A1) (-60 dBm)". With no
        /// name and no signal the label is just "A1", a blank id becomes "Unknown", and a null
        /// device gives "Unknown".
        /// </summary>
        private static string FormatMarkerLabel(BleObservedDevice? device)
        {
            if (device is null)
                return "Unknown";

            string? name = string.IsNullOrWhiteSpace(device.Name) ? null : device.Name;
            string id = string.IsNullOrWhiteSpace(device.DeviceId) ? "Unknown" : device.DeviceId;
            string? signal = string.IsNullOrWhiteSpace(device.SignalStrengthLabel)
                ? null
                : device.SignalStrengthLabel;

            if (!string.IsNullOrWhiteSpace(name))
            {
                return signal is null ? $"{name} ({id})" : $"{name} ({id}) ({signal} dBm)";
            }

            return signal is null ? id : $"{id} ({signal} dBm)";
        }
    }

    /// <summary>
    /// Immutable list entry pairing a display label with the device id used for matching. Both
    /// values are required, and null throws ArgumentNullException.
    /// </summary>
    public sealed class DetectedMarkerListItemModel
    {
        public DetectedMarkerListItemModel(string label, string deviceId)
        {
            Label = label ?? throw new ArgumentNullException(nameof(label));
            DeviceId = deviceId ?? throw new ArgumentNullException(nameof(deviceId));
        }

        public string Label { get; }
        public string DeviceId { get; }
    }

    /// <summary>
    /// BLE service that reports nothing: no local id, signal "Unknown", no latest device and an
    /// empty snapshot. Shared is a single reusable instance.
    /// </summary>
    public sealed class NoopBleSignalService : IBleSignalService
    {
        public static NoopBleSignalService Shared { get; } = new NoopBleSignalService();

        public string? GetLocalDeviceId()
        {
            return null;
        }

        public string GetLocalSignalStrength()
        {
            return "Unknown";
        }

        public BleObservedDevice? GetLatestObservedDevice()
        {
            return null;
        }

        public List<BleObservedDevice> GetObservedDevicesSnapshot()
        {
            return new List<BleObservedDevice>();
        }
    }

    /// <summary>
    /// P2P service whose methods return fixed values and contact no peer. Status calls report
    /// "Disconnected", the connection check reports "Pending", and every id lookup returns null.
    /// </summary>
    public sealed class NoopP2PConnectionService : IP2PConnectionService
    {
        public static NoopP2PConnectionService Shared { get; } = new NoopP2PConnectionService();

        public string SendConnectRequest(string preferredDeviceId = "")
        {
            return "Disconnected";
        }

        public string IsDeviceIdConnected(string deviceId)
        {
            return "Pending";
        }

        public string RemoveFromConnectedClients(string deviceId)
        {
            return "Disconnected";
        }

        public string? GetRemoteDeviceId()
        {
            return null;
        }

        public string? GetLocalDeviceId()
        {
            return null;
        }

        public string GetCurrentStatus()
        {
            return "Disconnected";
        }

        public string? GetRemoteDeviceIdAtIndex(int index)
        {
            return null;
        }

        /// <summary>
        /// The preferred channel is whatever BleFrameCodec defines as its default.
        /// </summary>
        public string GetPreferredLocalChannel()
        {
            return BleFrameCodec.DefaultChannel;
        }
    }

    /// <summary>
    /// Carries the id as it was passed to ShowConnectRequestPopup, which may be null or blank,
    /// together with the text shown in the popup.
    /// </summary>
    public sealed class ConnectRequestPopupEventArgs : EventArgs
    {
        public ConnectRequestPopupEventArgs(string remoteDeviceId, string messageText)
        {
            RemoteDeviceId = remoteDeviceId;
            MessageText = messageText;
        }

        public string RemoteDeviceId { get; }
        public string MessageText { get; }
    }
}
