using System.ComponentModel;
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.UI.ViewModels;

public sealed partial class MainViewModel
{
    private bool _isTimeToolsWindowOpen;
    private bool _isFoxHuntWindowOpen;
    private bool _isSoundSampleRunning;
    private bool _isNetworkChatWindowOpen;
    private bool _isPortScannerWindowOpen;
    private bool _isNotesEditorWindowOpen;
    private bool _isNearbyDevicesWindowOpen;

    public bool IsTimeToolsWindowOpen
    {
        get => _isTimeToolsWindowOpen;
        set => SetProperty(ref _isTimeToolsWindowOpen, value);
    }

    public bool IsMathToolsWindowOpen
    {
        get => _isMathToolsWindowOpen;
        set => SetProperty(ref _isMathToolsWindowOpen, value);
    }

    public bool IsQaToolsWindowOpen
    {
        get => _isQaToolsWindowOpen;
        set => SetProperty(ref _isQaToolsWindowOpen, value);
    }

    public bool IsAnagramWindowOpen
    {
        get => _isAnagramWindowOpen;
        set => SetProperty(ref _isAnagramWindowOpen, value);
    }

    public bool IsScrabbleWindowOpen
    {
        get => _isScrabbleWindowOpen;
        set => SetProperty(ref _isScrabbleWindowOpen, value);
    }

    public bool IsFoxHuntWindowOpen
    {
        get => _isFoxHuntWindowOpen;
        set => SetProperty(ref _isFoxHuntWindowOpen, value);
    }

    public bool IsNetworkChatWindowOpen
    {
        get => _isNetworkChatWindowOpen;
        set => SetProperty(ref _isNetworkChatWindowOpen, value);
    }

    public bool IsPortScannerWindowOpen
    {
        get => _isPortScannerWindowOpen;
        set => SetProperty(ref _isPortScannerWindowOpen, value);
    }

    public bool IsNotesEditorWindowOpen
    {
        get => _isNotesEditorWindowOpen;
        set => SetProperty(ref _isNotesEditorWindowOpen, value);
    }

    public bool IsNearbyDevicesWindowOpen
    {
        get => _isNearbyDevicesWindowOpen;
        set => SetProperty(ref _isNearbyDevicesWindowOpen, value);
    }

    public string TimeToolsStatus
    {
        get => _timeToolsStatus;
        set => SetProperty(ref _timeToolsStatus, value);
    }

    public string MathToolsStatus
    {
        get => _mathToolsStatus;
        set => SetProperty(ref _mathToolsStatus, value);
    }

    public string AnagramStatus
    {
        get => _anagramStatus;
        set => SetProperty(ref _anagramStatus, value);
    }

    public string ScrabbleStatus
    {
        get => _scrabbleStatus;
        set => SetProperty(ref _scrabbleStatus, value);
    }

    public string SoundSamplesStatus
    {
        get => _soundSamplesStatus;
        set => SetProperty(ref _soundSamplesStatus, value);
    }

    public bool IsSoundSampleRunning
    {
        get => _isSoundSampleRunning;
        set => SetProperty(ref _isSoundSampleRunning, value);
    }

    /// <summary>
    /// Panels in CloseToolWindows are closed before the flag is set; in the reverse order, opening
    /// Math or QA tools would be undone at once, since CloseToolWindows clears those flags too.
    /// </summary>
    public void OpenTimeToolsWindow()
    {
        CloseToolWindows();
        IsTimeToolsWindowOpen = true;
    }

    public void CloseTimeToolsWindow() => IsTimeToolsWindowOpen = false;

    public void OpenMathToolsWindow()
    {
        CloseToolWindows();
        IsMathToolsWindowOpen = true;
    }

    public void CloseMathToolsWindow() => IsMathToolsWindowOpen = false;

    public void OpenQaToolsWindow()
    {
        CloseToolWindows();
        IsQaToolsWindowOpen = true;
    }

    public void CloseQaToolsWindow() => IsQaToolsWindowOpen = false;

    /// <summary>
    /// Anagram and Scrabble open beside the text tools they are reached from.
    /// </summary>
    public void OpenAnagramWindow()
    {
        // No CloseToolWindows here, and OnPropertyChanged skips these two flags, so every other
        // open panel stays open beside this one; only Scrabble is closed.
        IsScrabbleWindowOpen = false;
        IsAnagramWindowOpen = true;
    }

    public void CloseAnagramWindow() => IsAnagramWindowOpen = false;

    public void OpenScrabbleWindow()
    {
        // Anagram and Scrabble exclude each other; each opener clears the other flag before
        // setting its own.
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = true;
    }

    public void CloseScrabbleWindow() => IsScrabbleWindowOpen = false;

    public void OpenFoxHuntWindow()
    {
        CloseToolWindows();
        IsFoxHuntWindowOpen = true;
    }

    public void CloseFoxHuntWindow() => IsFoxHuntWindowOpen = false;

    public void OpenNetworkChatWindow()
    {
        CloseToolWindows();
        IsNetworkChatWindowOpen = true;
    }

    public void CloseNetworkChatWindow() => IsNetworkChatWindowOpen = false;

    public void OpenPortScannerWindow()
    {
        CloseToolWindows();
        IsPortScannerWindowOpen = true;
    }

    /// <summary>
    /// A running scan is paused first, so it can be resumed when the panel opens again.
    /// </summary>
    public async Task ClosePortScannerWindowAsync()
    {
        // The flag is cleared only after the pause completes, so the panel stays shown while
        // pausing; if the pause throws, the panel stays open.
        if (IsPortScanRunning)
        {
            await PausePortScanAsync();
        }

        IsPortScannerWindowOpen = false;
    }

    public void OpenNotesEditorWindow()
    {
        CloseToolWindows();
        IsNotesEditorWindowOpen = true;
    }

    public void CloseNotesEditorWindow() => IsNotesEditorWindowOpen = false;

    public void OpenNearbyDevicesWindow()
    {
        CloseToolWindows();
        // The list is refreshed before the flag is set, so the panel opens showing the new list.
        RefreshNearbyDevices();
        IsNearbyDevicesWindowOpen = true;
    }

    public void CloseNearbyDevicesWindow() => IsNearbyDevicesWindowOpen = false;

    /// <summary>
    /// The Open…Window methods close the panels they list; the panels added beside them (time, fox
    /// hunt, chat, port scanner, notes editor, nearby devices) close here when another panel opens.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        // The base raise comes first, so listeners see the panel open before the other panels are
        // closed below.
        base.OnPropertyChanged(e);
        // Only a *WindowOpen property that is now true goes on. A flag set to false returns here,
        // so the closing assignments below cannot recurse. Anagram, Scrabble and
        // AudioHearingRanges never close the others, and a name with no public property on this
        // type gets null and returns.
        if (e.PropertyName is not { } name || !name.EndsWith("WindowOpen", StringComparison.Ordinal) ||
            name is nameof(IsAnagramWindowOpen) or nameof(IsScrabbleWindowOpen) or nameof(IsAudioHearingRangesWindowOpen) ||
            GetType().GetProperty(name)?.GetValue(this) is not true)
        {
            return;
        }

        // The &= keeps the panel just opened true and sets every other listed panel false, e.g.
        // opening chat leaves only IsNetworkChatWindowOpen true among these six.
        IsTimeToolsWindowOpen &= name == nameof(IsTimeToolsWindowOpen);
        IsFoxHuntWindowOpen &= name == nameof(IsFoxHuntWindowOpen);
        IsNetworkChatWindowOpen &= name == nameof(IsNetworkChatWindowOpen);
        IsPortScannerWindowOpen &= name == nameof(IsPortScannerWindowOpen);
        IsNotesEditorWindowOpen &= name == nameof(IsNotesEditorWindowOpen);
        IsNearbyDevicesWindowOpen &= name == nameof(IsNearbyDevicesWindowOpen);
    }

    /// <summary>
    /// Closes the panels the Open…Window methods list; opening the next panel closes the rest
    /// through OnPropertyChanged, so only that one shows.
    /// </summary>
    private void CloseToolWindows()
    {
        // The six panels handled by OnPropertyChanged are not cleared here; they close when the
        // caller sets its own flag.
        CloseWorkspaceWindows();
        IsSyncedDevicesWindowOpen = false;
        IsNetworkToolsWindowOpen = false;
        IsImageToolsWindowOpen = false;
        IsTextToolsWindowOpen = false;
        IsEncodingToolsWindowOpen = false;
        IsGeoToolsWindowOpen = false;
        IsAwsToolsWindowOpen = false;
        IsFileToolsWindowOpen = false;
        IsCameraToolsWindowOpen = false;
        IsAudioToolsWindowOpen = false;
        IsMathToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsQaToolsWindowOpen = false;
        IsDailyToolsWindowOpen = false;
    }

    /// <summary>
    /// Rebuilds every list the workspace feeds, keeping the selected note by id when it is still
    /// there.
    /// </summary>
    private void RefreshFromWorkspace(Guid? preferredNoteId = null)
    {
        // The list is emptied and refilled rather than merged, so every entry is a new object from
        // the workspace.
        Notes.Clear();
        foreach (var note in _workspace.GetActiveNotes())
        {
            Notes.Add(note);
        }

        // SelectedNote compares by reference, so the rebuilt note objects always reload the
        // editor fields.
        SelectedNote = Notes.FirstOrDefault(note => note.Id == preferredNoteId) ?? Notes.FirstOrDefault();

        SharedFiles.Clear();
        foreach (var sharedFile in _workspace.GetSharedFiles())
        {
            SharedFiles.Add(sharedFile);
        }

        SyncedDevices.Clear();
        foreach (var device in _workspace.GetSyncedDevices())
        {
            SyncedDevices.Add(new SyncedDeviceDisplayItem
            {
                DeviceName = device.DeviceName,
                Platform = device.Platform,
                IsFromThisDevice = device.DeviceId == _workspace.CurrentDeviceId,
                DeviceFirstSeen = device.FirstSeenUtc.LocalDateTime,
                DeviceLastSeen = device.LastSeenUtc.LocalDateTime,
                DeviceIpAddress = device.IpAddress,
                DeviceUsername = device.UserAccount,
                DeviceGpsCoordinates = device.LastKnownCoordinates,
                DeviceDriveUsedDisplay = FormatBytes(device.DriveUsedBytes),
                DeviceDriveFreeDisplay = FormatBytes(device.DriveFreeBytes),
                DeviceMemoryInUseDisplay = FormatBytes(device.RamInUseBytes),
                DeviceMemoryAvailableDisplay = FormatBytes(device.RamAvailableBytes),
                DeviceSourceSummary = $"Device id {device.DeviceId}"
            });
        }

        WifiAccessPoints.Clear();
        foreach (var accessPoint in _workspace.GetWifiAccessPoints())
        {
            WifiAccessPoints.Add(new WifiAccessPointDisplayItem
            {
                DisplayName = accessPoint.DisplayName,
                DeviceId = accessPoint.AccessPointId,
                Address = accessPoint.HardwareAddress,
                IsVisibleNow = accessPoint.CurrentSignalStrengthPercent is not null,
                CurrentSignal = FormatSignalStrength(accessPoint.CurrentSignalStrengthPercent, true),
                StrongestSignal = FormatSignalStrength(accessPoint.StrongestSignalStrengthPercent, false),
                TimeFirstSeen = accessPoint.FirstSeenUtc.LocalDateTime,
                TimeLastSeen = accessPoint.LastSeenUtc.LocalDateTime,
                Channel = accessPoint.Channel,
                Security = accessPoint.Security,
                StrongestCoordinates = FormatCoordinates(accessPoint.StrongestLatitude, accessPoint.StrongestLongitude),
                RawPayload = accessPoint.Details
            });
        }

        // Daily tools refresh last and keep their selections by id; null ids are passed when
        // nothing is selected.
        RefreshDailyToolsFromWorkspace(SelectedStandupEntry?.Id, SelectedDailyTodoItem?.Id);
    }
}
