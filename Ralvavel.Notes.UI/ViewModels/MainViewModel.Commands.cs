/*
 * Binds window-visibility flags, network-tool, AWS-profile and sync-setting state to the UI, and
 * turns user commands into calls on the workspace, the network tools, the AWS profile store and
 * nearby-device discovery. Every property setter goes through SetProperty, so bindings are
 * notified of each change. Commands that save settings go through ApplySyncSettingsAsync, which
 * validates the interval text, persists the settings to the workspace and restarts the auto-sync
 * loop; that loop can only start after LoadAsync has set _hasLoaded. Network and AWS commands set
 * a running flag before awaiting and clear it in finally, so a second request while one runs is
 * ignored.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using Ralvavel.Notes.Core;
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.Core.Services;

namespace Ralvavel.Notes.UI.ViewModels;

/// <summary>
/// Drives the widget's draft editor and sync settings against the shared workspace state for the current device.
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// The auto-sync loop reads this setting from saved workspace state, not from this property, so
    /// a change here takes effect only after ApplySyncSettingsAsync persists it.
    /// </summary>
    public bool AutoUpdateEnabled
    {
        get => _autoUpdateEnabled;
        set => SetProperty(ref _autoUpdateEnabled, value);
    }

    /// <summary>
    /// Kept as text so the editor can hold any input; only TryParseAutoSyncInterval interprets it,
    /// accepting 0 or a positive whole number, so "15" becomes 15 while "-5" and "1.5" are
    /// rejected.
    /// </summary>
    public string AutoSyncIntervalMinutes
    {
        get => _autoSyncIntervalMinutes;
        set => SetProperty(ref _autoSyncIntervalMinutes, value);
    }

    /// <summary>
    /// ImportSharedFileAsync stops with a prompt when this is null or whitespace, and clears it to
    /// empty only after a successful import.
    /// </summary>
    public string? SharedFileImportPath
    {
        get => _sharedFileImportPath;
        set => SetProperty(ref _sharedFileImportPath, value);
    }

    public string NetworkTarget
    {
        get => _networkTarget;
        set => SetProperty(ref _networkTarget, value);
    }

    /// <summary>
    /// Parsed only by TryParseNetworkPort for the TCP port check, so other network tools ignore
    /// whatever text it holds.
    /// </summary>
    public string NetworkPort
    {
        get => _networkPort;
        set => SetProperty(ref _networkPort, value);
    }

    /// <summary>
    /// Shows a "Running ..." line while a tool works, then is replaced by the tool's result text or
    /// by the caught exception's message.
    /// </summary>
    public string NetworkOutput
    {
        get => _networkOutput;
        set => SetProperty(ref _networkOutput, value);
    }

    public string NetworkWifiStatus
    {
        get => _networkWifiStatus;
        set => SetProperty(ref _networkWifiStatus, value);
    }

    public bool NetworkScanIncludeWifi
    {
        get => _networkScanIncludeWifi;
        set => SetProperty(ref _networkScanIncludeWifi, value);
    }

    public bool NetworkScanIncludeBluetooth
    {
        get => _networkScanIncludeBluetooth;
        set => SetProperty(ref _networkScanIncludeBluetooth, value);
    }

    /// <summary>
    /// Shared by RunNetworkToolAsync and RunWifiScanAsync, so a scan and a lookup can't overlap;
    /// while it is true, new requests return without any message.
    /// </summary>
    public bool IsNetworkToolRunning
    {
        get => _isNetworkToolRunning;
        set => SetProperty(ref _isNetworkToolRunning, value);
    }

    public AwsProfileRecord? SelectedAwsProfile
    {
        get => _selectedAwsProfile;
        set
        {
            // Editor fields are copied only when the selection really changes to a non-null
            // profile; setting null leaves the old field values in place, which is why callers
            // that clear the selection also call ResetAwsEditor.
            if (!SetProperty(ref _selectedAwsProfile, value) || value is null)
            {
                return;
            }

            AwsProfileName = value.Name;
            AwsAccessKeyId = value.AccessKeyId;
            AwsSecretAccessKey = value.SecretAccessKey;
            AwsSessionToken = value.SessionToken;
            // Blank region and output format fall back to "us-east-1" and "json", so these two
            // editor fields are never left empty after a load.
            AwsRegion = string.IsNullOrWhiteSpace(value.Region) ? "us-east-1" : value.Region;
            AwsOutputFormat = string.IsNullOrWhiteSpace(value.OutputFormat) ? "json" : value.OutputFormat;
            AwsStatus = $"Loaded AWS profile '{value.Name}' from local files.";
            AwsTestOutput = "Click Test credentials to verify this profile.";
            SelectAwsSecretProfileByName(value.Name);
            // Uses AwsRegion after the fallback, so a profile with a blank region selects
            // "us-east-1" in the region selector.
            SelectAwsSecretRegionByName(AwsRegion);
        }
    }

    public string AwsProfileName
    {
        get => _awsProfileName;
        set => SetProperty(ref _awsProfileName, value);
    }

    public string AwsAccessKeyId
    {
        get => _awsAccessKeyId;
        set => SetProperty(ref _awsAccessKeyId, value);
    }

    public string AwsSecretAccessKey
    {
        get => _awsSecretAccessKey;
        set => SetProperty(ref _awsSecretAccessKey, value);
    }

    public string AwsSessionToken
    {
        get => _awsSessionToken;
        set => SetProperty(ref _awsSessionToken, value);
    }

    public string AwsRegion
    {
        get => _awsRegion;
        set => SetProperty(ref _awsRegion, value);
    }

    public string AwsOutputFormat
    {
        get => _awsOutputFormat;
        set => SetProperty(ref _awsOutputFormat, value);
    }

    public string AwsStatus
    {
        get => _awsStatus;
        set => SetProperty(ref _awsStatus, value);
    }

    public string AwsTestOutput
    {
        get => _awsTestOutput;
        set => SetProperty(ref _awsTestOutput, value);
    }

    /// <summary>
    /// Guards TestAwsProfileAsync so only one credential test runs at a time.
    /// </summary>
    public bool IsAwsToolRunning
    {
        get => _isAwsToolRunning;
        set => SetProperty(ref _isAwsToolRunning, value);
    }

    public bool IsSyncedDevicesWindowOpen
    {
        get => _isSyncedDevicesWindowOpen;
        set => SetProperty(ref _isSyncedDevicesWindowOpen, value);
    }

    public bool IsNetworkToolsWindowOpen
    {
        get => _isNetworkToolsWindowOpen;
        set => SetProperty(ref _isNetworkToolsWindowOpen, value);
    }

    public bool IsImageToolsWindowOpen
    {
        get => _isImageToolsWindowOpen;
        set => SetProperty(ref _isImageToolsWindowOpen, value);
    }

    public bool IsTextToolsWindowOpen
    {
        get => _isTextToolsWindowOpen;
        set => SetProperty(ref _isTextToolsWindowOpen, value);
    }

    public bool IsEncodingToolsWindowOpen
    {
        get => _isEncodingToolsWindowOpen;
        set => SetProperty(ref _isEncodingToolsWindowOpen, value);
    }

    public bool IsGeoToolsWindowOpen
    {
        get => _isGeoToolsWindowOpen;
        set => SetProperty(ref _isGeoToolsWindowOpen, value);
    }

    public bool IsAwsToolsWindowOpen
    {
        get => _isAwsToolsWindowOpen;
        set => SetProperty(ref _isAwsToolsWindowOpen, value);
    }

    public bool IsNotesWindowOpen
    {
        get => _isNotesWindowOpen;
        set => SetProperty(ref _isNotesWindowOpen, value);
    }

    public bool IsSharedFilesWindowOpen
    {
        get => _isSharedFilesWindowOpen;
        set => SetProperty(ref _isSharedFilesWindowOpen, value);
    }

    public bool IsSettingsWindowOpen
    {
        get => _isSettingsWindowOpen;
        set => SetProperty(ref _isSettingsWindowOpen, value);
    }

    /// <summary>
    /// Gets a short description of the currently selected sync target type.
    /// </summary>
    public string SyncTargetPlaceholder => SelectedSyncMethod switch
    {
        SyncMethod.LocalFolder => "Sync root or network share (for example \\\\fileserver.example\\shared\\RalvavelUtilities)",
        SyncMethod.RalvavelUtilitiesSite => "Website URL (for example https://utilities.example)",
        SyncMethod.Sftp => "SFTP host name",
        _ => "Sync target"
    };

    /// <summary>
    /// Gets or sets the current status text shown in the widget.
    /// </summary>
    public string Status
    {
        // Nearly every command overwrites this, so it reflects only the last action taken.
        get => _status;
        set => SetProperty(ref _status, value);
    }

    /// <summary>
    /// Loads the current shared workspace snapshot into the draft editor.
    /// </summary>
    public Task LoadAsync()
    {
        // Settings are copied from workspace state into the editor before RefreshFromWorkspace, so
        // the editor starts from what was last saved.
        SelectedSyncMethod = _workspace.State.Sync.PreferredMethod;
        SyncTarget = _workspace.GetConfiguredTarget(SelectedSyncMethod);
        SyncApiKey = _workspace.State.Sync.RalvavelUtilitiesSiteApiKey;
        DeviceName = _workspace.State.Sync.DeviceName;
        AutoUpdateEnabled = _workspace.State.Sync.AutoUpdateEnabled;
        // Written with the invariant culture so TryParseAutoSyncInterval, which also parses
        // invariantly, reads the same number back.
        AutoSyncIntervalMinutes = _workspace.State.Sync.AutoSyncIntervalMinutes.ToString(CultureInfo.InvariantCulture);

        RefreshFromWorkspace();
        if (_workspace.State.LastSyncedUtc is { } lastSyncedUtc)
        {
            // The "g" format gives a short local date and time; without a recorded sync the
            // auto-sync description is shown instead.
            Status = $"Last synced {lastSyncedUtc.LocalDateTime:g}.";
        }
        else
        {
            Status = GetAutoSyncDescription("Local-first notes are ready.");
        }

        // Set last: until here RestartAutoSyncLoop tears down any loop but starts none, so
        // StartAutoSync or a settings save made before loading finishes starts no timer.
        _hasLoaded = true;
        // All the work above is synchronous, so an already-completed task is returned.
        return Task.CompletedTask;
    }

    public void StartAutoSync()
    {
        // Meant to follow LoadAsync; called earlier it only clears loop state because _hasLoaded
        // is still false.
        RestartAutoSyncLoop();
    }

    public void OpenNotesWindow()
    {
        // Only the notes, shared-files and settings windows are closed, so any open tool window
        // stays open beside the notes window.
        CloseWorkspaceWindows();
        IsNotesWindowOpen = true;
    }

    public void CloseNotesWindow()
    {
        IsNotesWindowOpen = false;
    }

    public void OpenSharedFilesWindow()
    {
        CloseWorkspaceWindows();
        IsSharedFilesWindowOpen = true;
    }

    public void CloseSharedFilesWindow()
    {
        IsSharedFilesWindowOpen = false;
    }

    public void OpenSettingsWindow()
    {
        CloseWorkspaceWindows();
        IsSettingsWindowOpen = true;
    }

    public void CloseSettingsWindow()
    {
        IsSettingsWindowOpen = false;
    }

    public void OpenSyncedDevicesWindow()
    {
        // Closes the workspace windows and every tool flag listed, leaving this as the only open
        // window among the flags this method touches.
        CloseWorkspaceWindows();
        IsImageToolsWindowOpen = false;
        IsTextToolsWindowOpen = false;
        IsEncodingToolsWindowOpen = false;
        IsGeoToolsWindowOpen = false;
        IsNetworkToolsWindowOpen = false;
        IsAwsToolsWindowOpen = false;
        IsFileToolsWindowOpen = false;
        IsCameraToolsWindowOpen = false;
        IsAudioToolsWindowOpen = false;
        IsMathToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsQaToolsWindowOpen = false;
        IsDailyToolsWindowOpen = false;
        IsSyncedDevicesWindowOpen = true;
    }

    public void CloseSyncedDevicesWindow()
    {
        IsSyncedDevicesWindowOpen = false;
    }

    public void OpenNetworkToolsWindow()
    {
        CloseWorkspaceWindows();
        IsImageToolsWindowOpen = false;
        IsTextToolsWindowOpen = false;
        IsEncodingToolsWindowOpen = false;
        IsSyncedDevicesWindowOpen = false;
        IsAwsToolsWindowOpen = false;
        IsFileToolsWindowOpen = false;
        IsCameraToolsWindowOpen = false;
        IsAudioToolsWindowOpen = false;
        IsMathToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsQaToolsWindowOpen = false;
        IsDailyToolsWindowOpen = false;
        IsNetworkToolsWindowOpen = true;
    }

    public void CloseNetworkToolsWindow()
    {
        // The geo tools window is closed together with the network tools window.
        IsNetworkToolsWindowOpen = false;
        IsGeoToolsWindowOpen = false;
    }

    public void OpenImageToolsWindow()
    {
        CloseWorkspaceWindows();
        IsSyncedDevicesWindowOpen = false;
        IsNetworkToolsWindowOpen = false;
        IsTextToolsWindowOpen = false;
        IsEncodingToolsWindowOpen = false;
        IsAwsToolsWindowOpen = false;
        IsFileToolsWindowOpen = false;
        IsCameraToolsWindowOpen = false;
        IsAudioToolsWindowOpen = false;
        IsMathToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsQaToolsWindowOpen = false;
        IsDailyToolsWindowOpen = false;
        IsImageToolsWindowOpen = true;
    }

    public void CloseImageToolsWindow()
    {
        // Also closes the geo tools window.
        IsImageToolsWindowOpen = false;
        IsGeoToolsWindowOpen = false;
    }

    public void OpenTextToolsWindow()
    {
        CloseWorkspaceWindows();
        IsSyncedDevicesWindowOpen = false;
        IsNetworkToolsWindowOpen = false;
        IsImageToolsWindowOpen = false;
        IsEncodingToolsWindowOpen = false;
        IsAwsToolsWindowOpen = false;
        IsFileToolsWindowOpen = false;
        IsCameraToolsWindowOpen = false;
        IsAudioToolsWindowOpen = false;
        IsMathToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsQaToolsWindowOpen = false;
        IsDailyToolsWindowOpen = false;
        IsTextToolsWindowOpen = true;
    }

    public void CloseTextToolsWindow()
    {
        // Closing text tools also closes the anagram, scrabble and geo tools windows.
        IsTextToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsGeoToolsWindowOpen = false;
    }

    public void OpenEncodingToolsWindow()
    {
        CloseWorkspaceWindows();
        IsSyncedDevicesWindowOpen = false;
        IsNetworkToolsWindowOpen = false;
        IsImageToolsWindowOpen = false;
        IsTextToolsWindowOpen = false;
        IsAwsToolsWindowOpen = false;
        IsFileToolsWindowOpen = false;
        IsCameraToolsWindowOpen = false;
        IsAudioToolsWindowOpen = false;
        IsMathToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsQaToolsWindowOpen = false;
        IsDailyToolsWindowOpen = false;
        IsEncodingToolsWindowOpen = true;
    }

    public void CloseEncodingToolsWindow()
    {
        // Closes the anagram, scrabble and geo tools windows along with encoding tools.
        IsEncodingToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsGeoToolsWindowOpen = false;
    }

    public void OpenGeoToolsWindow()
    {
        // Same pattern as the other tool openers: every other flag is cleared before this one is
        // set.
        CloseWorkspaceWindows();
        IsSyncedDevicesWindowOpen = false;
        IsNetworkToolsWindowOpen = false;
        IsImageToolsWindowOpen = false;
        IsTextToolsWindowOpen = false;
        IsEncodingToolsWindowOpen = false;
        IsAwsToolsWindowOpen = false;
        IsFileToolsWindowOpen = false;
        IsCameraToolsWindowOpen = false;
        IsAudioToolsWindowOpen = false;
        IsMathToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsQaToolsWindowOpen = false;
        IsDailyToolsWindowOpen = false;
        IsGeoToolsWindowOpen = true;
    }

    public void CloseGeoToolsWindow()
    {
        // Unlike the network, image, text and encoding closers, this clears only its own flag.
        IsGeoToolsWindowOpen = false;
    }

    public void OpenAwsToolsWindow()
    {
        // Clears the geo flag as well, since every other tool window is closed before this one
        // opens.
        CloseWorkspaceWindows();
        IsSyncedDevicesWindowOpen = false;
        IsNetworkToolsWindowOpen = false;
        IsImageToolsWindowOpen = false;
        IsTextToolsWindowOpen = false;
        IsEncodingToolsWindowOpen = false;
        IsGeoToolsWindowOpen = false;
        IsFileToolsWindowOpen = false;
        IsCameraToolsWindowOpen = false;
        IsAudioToolsWindowOpen = false;
        IsMathToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsQaToolsWindowOpen = false;
        IsDailyToolsWindowOpen = false;
        IsAwsToolsWindowOpen = true;
    }

    public void CloseAwsToolsWindow()
    {
        IsAwsToolsWindowOpen = false;
    }

    public Task RefreshAwsProfilesAsync(string? preferredProfileName = null)
    {
        // The collection is cleared and refilled from the freshly loaded list so the UI shows
        // exactly what the store returned.
        var profiles = _awsProfiles.LoadProfiles();
        AwsProfiles.Clear();
        foreach (var profile in profiles)
        {
            AwsProfiles.Add(profile);
        }

        RefreshAwsSecretSelectors(profiles);
        // Name priority: the explicit argument, then the currently selected profile's name, then
        // whatever is typed in the editor.
        var targetProfileName = preferredProfileName ?? SelectedAwsProfile?.Name ?? AwsProfileName;
        // Matching ignores case and falls back to the first profile, so a target of "DEV" selects
        // a stored "dev", and an unknown name selects the first entry.
        var preferredProfile = profiles.FirstOrDefault(profile => string.Equals(profile.Name, targetProfileName, StringComparison.OrdinalIgnoreCase))
                               ?? profiles.FirstOrDefault();
        if (preferredProfile is not null)
        {
            SelectedAwsProfile = preferredProfile;
            AwsStatus = $"Loaded {profiles.Count} AWS profile(s) from local files.";
        }
        else
        {
            // Clearing the selection does not touch the editor, so ResetAwsEditor follows to blank
            // the fields.
            SelectedAwsProfile = null;
            ResetAwsEditor();
            AwsStatus = "No local AWS profiles were found. Save a profile to create one.";
            AwsTestOutput = "Choose or create a profile, then test its credentials.";
        }

        return Task.CompletedTask;
    }

    public void PrepareNewAwsProfile()
    {
        // Setting null leaves the editor fields unchanged, hence the explicit ResetAwsEditor call.
        SelectedAwsProfile = null;
        ResetAwsEditor();
        AwsStatus = "Enter a profile name and credentials to save a new AWS profile.";
        AwsTestOutput = "Choose or create a profile, then test its credentials.";
    }

    public async Task SaveAwsProfileAsync()
    {
        var profile = BuildAwsProfileFromEditor();
        try
        {
            // Passing the saved name into the refresh reselects the newly saved profile; the
            // refresh writes its own AwsStatus, so the save message must be set after it.
            await _awsProfiles.SaveProfileAsync(profile);
            await RefreshAwsProfilesAsync(profile.Name);
            AwsStatus = $"Saved AWS profile '{profile.Name}'.";
            Status = $"AWS profile '{profile.Name}' saved locally.";
        }
        catch (InvalidOperationException exception)
        {
            // Only InvalidOperationException is caught and its message shown; any other exception
            // propagates to the caller.
            AwsStatus = exception.Message;
            Status = "AWS profile save failed.";
        }
    }

    public async Task TestAwsProfileAsync()
    {
        // A second test request while one is running returns silently.
        if (IsAwsToolRunning)
        {
            return;
        }

        var profile = BuildAwsProfileFromEditor();
        // The name is checked before the running flag is set, so a rejected request never marks
        // the tool busy.
        if (string.IsNullOrWhiteSpace(profile.Name))
        {
            AwsStatus = "Enter a profile name before testing credentials.";
            return;
        }

        IsAwsToolRunning = true;
        AwsTestOutput = "Testing AWS credentials against STS...";
        AwsStatus = $"Testing profile '{profile.Name}'.";
        try
        {
            // Tests the values currently in the editor, which may differ from the saved profile
            // until they are saved.
            var result = await _awsProfiles.TestProfileAsync(profile);
            AwsTestOutput = BuildAwsTestOutput(profile.Name, result);
            AwsStatus = result.IsSuccess
                ? $"AWS profile '{profile.Name}' is valid."
                : $"AWS profile '{profile.Name}' failed validation.";
            Status = AwsStatus;
        }
        finally
        {
            // Runs even if the test throws, so the tool never stays marked busy; exceptions here
            // are not caught and reach the caller.
            IsAwsToolRunning = false;
        }
    }

    /// <summary>
    /// Saves the current device sync settings without saving the active draft note.
    /// </summary>
    public async Task SaveSettingsAsync()
    {
        // On an invalid interval ApplySyncSettingsAsync has already set an explanatory Status,
        // which is left in place.
        if (!await ApplySyncSettingsAsync())
        {
            return;
        }

        Status = GetAutoSyncDescription("Sync settings saved.");
    }

    /// <summary>
    /// Creates a new draft note and makes it the active editor selection.
    /// </summary>
    public async Task CreateNoteAsync()
    {
        var note = await _workspace.CreateNoteAsync();
        // Passing the new id makes the created note the active selection after the refresh.
        RefreshFromWorkspace(note.Id);
        Status = "Created a new local note.";
    }

    public async Task ImportSharedFileAsync()
    {
        if (string.IsNullOrWhiteSpace(SharedFileImportPath))
        {
            Status = "Enter a file path to add it to Shared Files.";
            return;
        }

        try
        {
            // The path is passed exactly as typed; per the status text below, the file is copied
            // locally and uploaded on a later sync.
            await _workspace.ImportSharedFileAsync(SharedFileImportPath);
            // Cleared only on success, so a failed path stays in the box to be corrected.
            SharedFileImportPath = string.Empty;
            RefreshFromWorkspace(SelectedNote?.Id);
            Status = "Shared file copied locally. It will upload on the next sync.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // Only IO, access and argument errors are shown as status text; other exceptions
            // propagate.
            Status = exception.Message;
        }
    }

    /// <summary>
    /// Saves the current draft and device-sync settings to the local-first workspace.
    /// </summary>
    public async Task SaveCurrentNoteAsync()
    {
        // With nothing selected a note is created first, so saving always has a target.
        if (SelectedNote is null)
        {
            await CreateNoteAsync();
        }

        // Checked again because creation may still leave no selection.
        if (SelectedNote is null)
        {
            return;
        }

        // Settings are applied before the draft; an invalid interval aborts the whole save, so the
        // draft is not written either.
        if (!await ApplySyncSettingsAsync())
        {
            return;
        }

        // Not cancellable; the save runs to completion even if the UI moves on.
        await SaveDraftAsync(CancellationToken.None);
        // Refreshing with the same id keeps this note selected after the save.
        RefreshFromWorkspace(SelectedNote.Id);
        Status = "Saved locally.";
    }

    /// <summary>
    /// Deletes the current note locally.
    /// </summary>
    public async Task DeleteCurrentNoteAsync()
    {
        if (SelectedNote is null)
        {
            return;
        }

        // The id is captured before deletion because the selection changes once the workspace is
        // refreshed.
        var deletedId = SelectedNote.Id;
        await _workspace.DeleteNoteAsync(deletedId);
        // No id is passed, so the selection after deletion is whatever RefreshFromWorkspace
        // chooses by default.
        RefreshFromWorkspace();
        Status = "Note deleted locally.";
    }

    /// <summary>
    /// Applies the current device settings and runs a manual, forced sync immediately.
    /// </summary>
    public async Task SyncAsync()
    {
        if (!await ApplySyncSettingsAsync())
        {
            return;
        }

        // Surface the concrete folder in the status line when this device
        // is syncing via a shared folder.
        Status = SelectedSyncMethod == SyncMethod.LocalFolder
                 && !string.IsNullOrWhiteSpace(_workspace.State.Sync.LocalFolderPath)
            ? $"Syncing to {_workspace.State.Sync.LocalFolderPath}..."
            : $"Syncing via {SelectedSyncMethod}...";
        // A manual sync passes isAutomatic: false and no cancellation token, so restarting the
        // auto-sync loop does not stop it.
        await SyncCoreAsync(isAutomatic: false, CancellationToken.None);
    }

    /// <summary>
    /// Each tool wrapper supplies a label and a delegate; the label is used in Status and,
    /// lowercased, in the running message.
    /// </summary>
    public Task RunPingAsync() => RunNetworkToolAsync(
        "Ping",
        target => _networkTools.PingAsync(target));

    public Task RunDnsLookupAsync() => RunNetworkToolAsync(
        "DNS lookup",
        target => _networkTools.LookupDnsAsync(target));

    public Task RunMxLookupAsync() => RunNetworkToolAsync(
        "MX lookup",
        target => _networkTools.LookupMxAsync(target));

    public Task RunReverseLookupAsync() => RunNetworkToolAsync(
        "Reverse lookup",
        target => _networkTools.ReverseLookupAsync(target));

    public async Task RunPortCheckAsync()
    {
        // The port is validated before RunNetworkToolAsync runs, so a bad port is reported even
        // when the target is empty or another tool is running.
        if (!TryParseNetworkPort(out var port))
        {
            NetworkOutput = "Enter a whole-number TCP port between 1 and 65535.";
            Status = "TCP port check needs a valid port number.";
            return;
        }

        await RunNetworkToolAsync(
            "TCP port check",
            target => _networkTools.CheckPortAsync(target, port));
    }

    public Task RunTraceRouteAsync() => RunNetworkToolAsync(
        "Trace route",
        target => _networkTools.TraceRouteAsync(target));

    public Task RunPacketLossDetectionAsync() => RunNetworkToolAsync(
        "Packet loss detector",
        target => _networkTools.DetectPacketLossAsync(target));

    public async Task RunWifiScanAsync()
    {
        // The source check comes before the busy check, so this prompt appears even while another
        // tool is running.
        if (!NetworkScanIncludeWifi && !NetworkScanIncludeBluetooth)
        {
            NetworkWifiStatus = "Check Wi-Fi and/or Bluetooth before starting a nearby-device scan.";
            Status = "Nearby-device scan needs at least one source enabled.";
            return;
        }

        if (IsNetworkToolRunning)
        {
            return;
        }

        IsNetworkToolRunning = true;
        NetworkWifiStatus = "Scanning nearby devices on this device...";
        NetworkOutput = "Running nearby-device scan...";
        Status = "Nearby-device scan started.";

        try
        {
            var scanResult = await _nearbyDeviceDiscovery.ScanAsync(
                NetworkScanIncludeWifi,
                NetworkScanIncludeBluetooth);
            // The scan is recorded in the workspace first, and the refresh then shows it while
            // keeping the current note selected.
            await _workspace.RecordNearbyDeviceScanAsync(scanResult);
            RefreshFromWorkspace(SelectedNote?.Id);

            // Only Wi-Fi and Bluetooth source kinds are counted; with 3 Wi-Fi and 2 Bluetooth
            // targets the status reads "Visible now: 5 device(s) total. Wi-Fi: 3. Bluetooth: 2."
            var wifiCount = scanResult.Targets.Count(target => target.SourceKind == FoxHuntSourceKind.Wifi);
            var bluetoothCount = scanResult.Targets.Count(target => target.SourceKind == FoxHuntSourceKind.Bluetooth);
            var totalCount = wifiCount + bluetoothCount;
            NetworkWifiStatus = totalCount == 0
                ? "No Wi-Fi or Bluetooth devices were visible in the latest scan."
                : $"Visible now: {totalCount} device(s) total. Wi-Fi: {wifiCount}. Bluetooth: {bluetoothCount}.";
            NetworkOutput = BuildNearbyDeviceScanOutput(scanResult, wifiCount, bluetoothCount);
            Status = totalCount == 0
                ? "Nearby-device scan completed with no visible devices."
                : $"Nearby-device scan completed. Found {totalCount} device(s).";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException or NotSupportedException)
        {
            NetworkWifiStatus = "Nearby-device scan failed on this device.";
            NetworkOutput = exception.Message;
            Status = "Nearby-device scan failed.";
        }
        finally
        {
            IsNetworkToolRunning = false;
        }
    }

    private async Task<bool> ApplySyncSettingsAsync()
    {
        // Nothing is saved on an invalid interval; callers check the false result and stop.
        if (!TryParseAutoSyncInterval(out var intervalMinutes))
        {
            Status = "Auto-sync interval must be 0 or a whole number of minutes.";
            return false;
        }

        // All editor settings are saved in one call, and the restart afterwards picks up the saved
        // interval from workspace state.
        await _workspace.SaveSyncSettingsAsync(
            SelectedSyncMethod,
            DeviceName,
            SyncTarget,
            SyncApiKey,
            AutoUpdateEnabled,
            intervalMinutes);
        RestartAutoSyncLoop();
        return true;
    }

    private async Task RunNetworkToolAsync(string toolName, Func<string, Task<string>> operation)
    {
        // Trimmed so surrounding spaces are neither sent to the tool nor counted as a target.
        var target = NetworkTarget.Trim();
        // The empty-target check comes before the busy check, so the prompt appears even while a
        // tool runs.
        if (string.IsNullOrWhiteSpace(target))
        {
            NetworkOutput = "Enter a host name, domain, or IP address first.";
            Status = $"{toolName} needs a target.";
            return;
        }

        if (IsNetworkToolRunning)
        {
            return;
        }

        IsNetworkToolRunning = true;
        NetworkOutput = $"Running {toolName.ToLowerInvariant()}...";
        Status = $"{toolName} started.";
        try
        {
            // The whole output is replaced by the tool's result text.
            NetworkOutput = await operation(target);
            Status = $"{toolName} completed.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or System.Net.Sockets.SocketException or InvalidOperationException)
        {
            NetworkOutput = exception.Message;
            Status = $"{toolName} failed.";
        }
        finally
        {
            IsNetworkToolRunning = false;
        }
    }

    /// <summary>
    /// Touches only the three workspace windows; tool windows are handled by each opener.
    /// </summary>
    private void CloseWorkspaceWindows()
    {
        IsNotesWindowOpen = false;
        IsSharedFilesWindowOpen = false;
        IsSettingsWindowOpen = false;
    }

    private bool TryParseAutoSyncInterval(out int intervalMinutes)
    {
        // NumberStyles.Integer allows surrounding whitespace and a sign, so " 10 " parses to 10,
        // while "-3" parses but fails the range check below.
        if (!int.TryParse(AutoSyncIntervalMinutes, NumberStyles.Integer, CultureInfo.InvariantCulture, out intervalMinutes))
        {
            // Reset to 0 on a parse failure so the out value is defined.
            intervalMinutes = default;
            return false;
        }

        return intervalMinutes >= 0;
    }

    private bool TryParseNetworkPort(out int port)
    {
        if (!int.TryParse(NetworkPort, NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
        {
            port = default;
            return false;
        }

        // For example "0" and "70000" fail, while "443" succeeds with port 443.
        return port is >= 1 and <= 65535;
    }

    private void RestartAutoSyncLoop()
    {
        // The previous loop is cancelled and its source disposed before any new one starts, and
        // its task is dropped without being awaited, so at most one loop is tracked.
        _autoSyncCancellationSource?.Cancel();
        _autoSyncCancellationSource?.Dispose();
        _autoSyncCancellationSource = null;
        _autoSyncTask = null;

        // Before LoadAsync completes, the method only tears down and never starts a loop.
        if (!_hasLoaded)
        {
            return;
        }

        // The interval is read back from workspace state after it was saved, not from the editor
        // text. Negative stored values are clamped to 0, which means disabled, so
        // TimeSpan.FromMinutes never gets a negative value. With AutoUpdateEnabled off it counts as 0.
        var intervalMinutes = _workspace.State.Sync.AutoUpdateEnabled ? Math.Max(0, _workspace.State.Sync.AutoSyncIntervalMinutes) : 0;
        // For example, enabled with 15 stored gives a 15-minute loop, while disabled with 15
        // stored gives 0 and no loop.
        if (intervalMinutes == 0)
        {
            // ApplySyncSettingsAsync callers such as SaveSettingsAsync may overwrite this message
            // right afterwards.
            Status = "Automatic sync is disabled for this device.";
            return;
        }

        // A fresh source per loop means cancelling it stops only the loop started here.
        _autoSyncCancellationSource = new CancellationTokenSource();
        _autoSyncTask = RunAutoSyncLoopAsync(TimeSpan.FromMinutes(intervalMinutes), _autoSyncCancellationSource.Token);
    }

    private async Task RunAutoSyncLoopAsync(TimeSpan interval, CancellationToken cancellationToken)
    {
        // PeriodicTimer's first tick comes after one full interval, so no sync runs immediately
        // when the loop starts; the using disposes the timer when the loop exits.
        using var timer = new PeriodicTimer(interval);
        try
        {
            // Cancellation makes the wait or the running sync throw OperationCanceledException,
            // which the empty catch below swallows so the loop ends quietly.
            while (await timer.WaitForNextTickAsync(cancellationToken))
            {
                // Timer syncs pass isAutomatic: true. Manual SyncAsync passes false.
                await SyncCoreAsync(isAutomatic: true, cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
