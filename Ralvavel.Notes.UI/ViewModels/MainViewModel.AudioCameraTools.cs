/*
 * Holds the bindable state and actions behind several tool windows: audio tools, an AWS Secrets
 * Manager browser, camera and video capture, and a connectivity monitor. Each property setter
 * routes through SetProperty, so bound controls update. Opening a tool window clears the open
 * flags of the other tool windows it lists before setting its own. The AWS code keeps profile and
 * region toggle lists that are rebuilt while keeping earlier choices, then turns the selected
 * toggles into one browse call. The camera methods build an options object from the current
 * settings, pass it to _cameraTools, copy the result message into a status, and store the output
 * path only on success.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls.ApplicationLifetimes;
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.Core.Services;
using Avalonia.Threading;
using Ralvavel.Notes.UI.Services;

namespace Ralvavel.Notes.UI.ViewModels;

public sealed partial class MainViewModel : ObservableObject
{
    private bool _isAudioToolsWindowOpen;

    private bool _isAudioHearingRangesWindowOpen;

    private bool _isMicrophoneAudioRecording;
    private bool _isSystemAudioRecording;
    private bool _isActiveNoiseCancellationRunning;
    private bool _isToneGeneratorRunning;
    private bool _isTextToSpeechRunning;
    private bool _isSpeechToTextListening;
    private bool _isMorseCodeListening;

    public bool IsAudioToolsWindowOpen
    {
        get => _isAudioToolsWindowOpen;
        set => SetProperty(ref _isAudioToolsWindowOpen, value);
    }

    public bool IsAudioHearingRangesWindowOpen
    {
        get => _isAudioHearingRangesWindowOpen;
        set => SetProperty(ref _isAudioHearingRangesWindowOpen, value);
    }

    public string MicrophoneAudioStatus
    {
        get => _microphoneAudioStatus;
        set => SetProperty(ref _microphoneAudioStatus, value);
    }

    public string SystemAudioStatus
    {
        get => _systemAudioStatus;
        set => SetProperty(ref _systemAudioStatus, value);
    }

    public string ActiveNoiseCancellationStatus
    {
        get => _activeNoiseCancellationStatus;
        set => SetProperty(ref _activeNoiseCancellationStatus, value);
    }

    public string ToneGeneratorFrequency
    {
        get => _toneGeneratorFrequency;
        set => SetProperty(ref _toneGeneratorFrequency, value);
    }

    public string SelectedToneGeneratorWaveform
    {
        get => _selectedToneGeneratorWaveform;
        set => SetProperty(ref _selectedToneGeneratorWaveform, value);
    }

    public string SelectedToneGeneratorPreset
    {
        get => _selectedToneGeneratorPreset;
        set => SetProperty(ref _selectedToneGeneratorPreset, value);
    }

    public string ToneGeneratorStatus
    {
        get => _toneGeneratorStatus;
        set => SetProperty(ref _toneGeneratorStatus, value);
    }

    public string TextToSpeechInput
    {
        get => _textToSpeechInput;
        set => SetProperty(ref _textToSpeechInput, value);
    }

    public string TextToSpeechStatus
    {
        get => _textToSpeechStatus;
        set => SetProperty(ref _textToSpeechStatus, value);
    }

    public string SpeechToTextTranscript
    {
        get => _speechToTextTranscript;
        set => SetProperty(ref _speechToTextTranscript, value);
    }

    public string SpeechToTextStatus
    {
        get => _speechToTextStatus;
        set => SetProperty(ref _speechToTextStatus, value);
    }

    public string MorseCodeInput
    {
        get => _morseCodeInput;
        set => SetProperty(ref _morseCodeInput, value);
    }

    public string MorseCodeEncodedText
    {
        get => _morseCodeEncodedText;
        set => SetProperty(ref _morseCodeEncodedText, value);
    }

    public string MorseCodeDecodedText
    {
        get => _morseCodeDecodedText;
        set => SetProperty(ref _morseCodeDecodedText, value);
    }

    public string MorseCodeStatus
    {
        get => _morseCodeStatus;
        set => SetProperty(ref _morseCodeStatus, value);
    }

    public string? LastMicrophoneRecordingPath
    {
        get => _lastMicrophoneRecordingPath;
        set => SetProperty(ref _lastMicrophoneRecordingPath, value);
    }

    public string? LastSystemAudioRecordingPath
    {
        get => _lastSystemAudioRecordingPath;
        set => SetProperty(ref _lastSystemAudioRecordingPath, value);
    }

    public bool IsMicrophoneAudioRecording
    {
        get => _isMicrophoneAudioRecording;
        set => SetProperty(ref _isMicrophoneAudioRecording, value);
    }

    public bool IsSystemAudioRecording
    {
        get => _isSystemAudioRecording;
        set => SetProperty(ref _isSystemAudioRecording, value);
    }

    public bool IsActiveNoiseCancellationRunning
    {
        get => _isActiveNoiseCancellationRunning;
        set => SetProperty(ref _isActiveNoiseCancellationRunning, value);
    }

    public bool IsToneGeneratorRunning
    {
        get => _isToneGeneratorRunning;
        set => SetProperty(ref _isToneGeneratorRunning, value);
    }

    public bool IsTextToSpeechRunning
    {
        get => _isTextToSpeechRunning;
        set => SetProperty(ref _isTextToSpeechRunning, value);
    }

    public bool IsSpeechToTextListening
    {
        get => _isSpeechToTextListening;
        set => SetProperty(ref _isSpeechToTextListening, value);
    }

    public bool IsMorseCodeListening
    {
        get => _isMorseCodeListening;
        set => SetProperty(ref _isMorseCodeListening, value);
    }

    /// <summary>
    /// Sets the open flag of every other tool window listed here to false before opening this one,
    /// so at most one of them is shown. OpenCameraToolsWindow keeps the same list, so a new tool
    /// window flag must be added to both methods.
    /// </summary>
    public void OpenAudioToolsWindow()
    {
        IsSyncedDevicesWindowOpen = false;
        IsNetworkToolsWindowOpen = false;
        IsImageToolsWindowOpen = false;
        IsTextToolsWindowOpen = false;
        IsEncodingToolsWindowOpen = false;
        IsGeoToolsWindowOpen = false;
        IsAwsToolsWindowOpen = false;
        IsFileToolsWindowOpen = false;
        IsCameraToolsWindowOpen = false;
        IsMathToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsQaToolsWindowOpen = false;
        IsDailyToolsWindowOpen = false;
        IsAudioToolsWindowOpen = true;
    }

    /// <summary>
    /// Closes the hearing ranges window first, so it does not stay open after its parent tools
    /// window has gone.
    /// </summary>
    public void CloseAudioToolsWindow()
    {
        IsAudioHearingRangesWindowOpen = false;
        IsAudioToolsWindowOpen = false;
    }

    private bool _isAwsSecretsBrowserRunning;

    public string AwsSecretsStatus
    {
        get => _awsSecretsStatus;
        set => SetProperty(ref _awsSecretsStatus, value);
    }

    public string AwsSecretsOutput
    {
        get => _awsSecretsOutput;
        set => SetProperty(ref _awsSecretsOutput, value);
    }

    public bool IsAwsSecretsBrowserRunning
    {
        get => _isAwsSecretsBrowserRunning;
        set => SetProperty(ref _isAwsSecretsBrowserRunning, value);
    }

    /// <summary>
    /// Turns the selected profile and region toggles into one call to the profile service, then
    /// fills AwsSecretEntries with the sorted results. If the service throws, the exception reaches
    /// the caller, but the finally block still clears the running flag, so later calls are not
    /// locked out.
    /// </summary>
    public async Task BrowseAwsSecretsAsync()
    {
        // This guard stops a second browse from starting while one is awaiting. The flag is set
        // only after both selection checks pass.
        if (IsAwsSecretsBrowserRunning)
        {
            return;
        }

        // The set compares names without regard to case and collapses duplicates, so a toggle
        // valued "Dev" matches a profile named "dev".
        var selectedProfileNames = new HashSet<string>(
            AwsSecretProfileSelections
                .Where(item => item.IsSelected)
                .Select(item => item.Value),
            StringComparer.OrdinalIgnoreCase);

        // Only toggles that still match a loaded profile record take part. If every selected
        // toggle is stale, the array is empty and the method stops at the first check below.
        var selectedProfiles = AwsProfiles
            .Where(profile => selectedProfileNames.Contains(profile.Name))
            .ToArray();

        // Blank values are dropped and values that differ only in case collapse. For example,
        // "us-east-1" and "US-EAST-1" both selected give one region.
        var selectedRegions = AwsSecretRegionSelections
            .Where(item => item.IsSelected)
            .Select(item => item.Value)
            .Where(region => !string.IsNullOrWhiteSpace(region))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // Both checks return before the running flag is set or AwsSecretEntries is cleared, so the
        // earlier results stay on screen alongside the guidance message.
        if (selectedProfiles.Length == 0)
        {
            AwsSecretsStatus = "Choose at least one AWS profile before browsing secrets.";
            AwsSecretsOutput = "No secrets request was sent because no profiles were selected.";
            return;
        }

        if (selectedRegions.Length == 0)
        {
            AwsSecretsStatus = "Choose at least one AWS region before browsing secrets.";
            AwsSecretsOutput = "No secrets request was sent because no regions were selected.";
            return;
        }

        IsAwsSecretsBrowserRunning = true;
        // The old entries are cleared before the await, so results from an earlier browse are
        // never mixed with the new ones.
        AwsSecretEntries.Clear();
        AwsSecretsStatus = $"Browsing secrets across {selectedProfiles.Length} profile(s) and {selectedRegions.Length} region(s)...";
        AwsSecretsOutput = "Contacting AWS Secrets Manager...";

        try
        {
            var result = await _awsProfiles.BrowseSecretsAsync(selectedProfiles, selectedRegions);

            // Rows are ordered by profile, then region, then secret name, all compared without
            // regard to case. They are added one at a time to the observable collection.
            foreach (var secret in result.Secrets
                         .OrderBy(secret => secret.ProfileName, StringComparer.OrdinalIgnoreCase)
                         .ThenBy(secret => secret.Region, StringComparer.OrdinalIgnoreCase)
                         .ThenBy(secret => secret.SecretName, StringComparer.OrdinalIgnoreCase))
            {
                AwsSecretEntries.Add(secret);
            }

            // The message reports the total returned by the service, which matches the number of
            // rows just added.
            AwsSecretsStatus = result.Secrets.Count == 0
                ? "No accessible secrets were returned for the selected profiles and regions."
                : $"Found {result.Secrets.Count} accessible secret(s) across the selected profiles and regions.";

            // Each service message becomes one line of output. An empty message list is replaced
            // by a fixed sentence, so the output is never left blank.
            AwsSecretsOutput = result.Messages.Count == 0
                ? "AWS Secrets Manager did not return any additional status messages."
                : string.Join(Environment.NewLine, result.Messages);

            // The main status line mirrors the secrets status only on the success path. Validation
            // failures and exceptions leave it unchanged.
            Status = AwsSecretsStatus;
        }
        finally
        {
            IsAwsSecretsBrowserRunning = false;
        }
    }

    /// <summary>
    /// Rebuilds both toggle lists from a fresh profile list while keeping each existing item's
    /// selected state. Existing values must be distinct when case is ignored, because ToDictionary
    /// throws on a repeated key.
    /// </summary>
    private void RefreshAwsSecretSelectors(IReadOnlyList<AwsProfileRecord> profiles)
    {
        var selectedProfiles = AwsSecretProfileSelections.ToDictionary(
            item => item.Value,
            item => item.IsSelected,
            StringComparer.OrdinalIgnoreCase);

        var selectedRegions = AwsSecretRegionSelections.ToDictionary(
            item => item.Value,
            item => item.IsSelected,
            StringComparer.OrdinalIgnoreCase);

        // The fallbacks decide the initial state only of items that had no earlier toggle. The
        // selected profile's name and non-blank region win; otherwise AwsProfileName and AwsRegion
        // are used.
        var fallbackProfileName = SelectedAwsProfile?.Name ?? AwsProfileName;
        var fallbackRegion = string.IsNullOrWhiteSpace(SelectedAwsProfile?.Region)
            ? AwsRegion
            : SelectedAwsProfile!.Region;

        AwsSecretProfileSelections.Clear();
        foreach (var profile in profiles)
        {
            // Example: dev was selected and prod was not, the new list is dev, prod and test, and
            // the fallback is "test". The result is dev on, prod off and test on.
            var isSelected = selectedProfiles.TryGetValue(profile.Name, out var previous)
                ? previous
                : string.Equals(profile.Name, fallbackProfileName, StringComparison.OrdinalIgnoreCase);

            AwsSecretProfileSelections.Add(new SelectionToggleItem
            {
                Value = profile.Name,
                Label = profile.Name,
                Description = string.IsNullOrWhiteSpace(profile.Region)
                    ? "No default region configured"
                    : $"Default region: {profile.Region}",
                IsSelected = isSelected
            });
        }

        // The region list draws on the profiles' own regions plus the fallback region, so the
        // region chosen for the current profile is always offered.
        var availableRegions = DiscoverAwsRegions(profiles, fallbackRegion);

        AwsSecretRegionSelections.Clear();
        foreach (var region in availableRegions)
        {
            var isSelected = selectedRegions.TryGetValue(region, out var previous)
                ? previous
                : string.Equals(region, fallbackRegion, StringComparison.OrdinalIgnoreCase);

            AwsSecretRegionSelections.Add(new SelectionToggleItem
            {
                Value = region,
                Label = region,
                Description = "Discovered from local AWS profile configuration",
                IsSelected = isSelected
            });
        }

        // Runs after both lists are rebuilt. The region list is never empty here, because
        // DiscoverAwsRegions supplies a default, but the profile list is empty when no profiles
        // were passed, and then nothing is selected.
        EnsureAtLeastOneAwsSelection(AwsSecretProfileSelections);
        EnsureAtLeastOneAwsSelection(AwsSecretRegionSelections);
    }

    /// <summary>
    /// Selection is exclusive: every other profile is switched off. A name that matches no item
    /// leaves all profiles deselected, unlike the region version below.
    /// </summary>
    private void SelectAwsSecretProfileByName(string profileName)
    {
        foreach (var item in AwsSecretProfileSelections)
        {
            item.IsSelected = string.Equals(item.Value, profileName, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Makes the given region the only selected one. A blank region returns without changing
    /// anything.
    /// </summary>
    private void SelectAwsSecretRegionByName(string region)
    {
        if (string.IsNullOrWhiteSpace(region))
        {
            return;
        }

        var matched = false;
        foreach (var item in AwsSecretRegionSelections)
        {
            item.IsSelected = string.Equals(item.Value, region, StringComparison.OrdinalIgnoreCase);
            // The matched flag becomes true once any item equals the region, and the loop still
            // visits every item so the others are switched off.
            matched |= item.IsSelected;
        }

        // A region missing from the list is appended already selected, so the requested region
        // always ends up selected.
        if (!matched)
        {
            AwsSecretRegionSelections.Add(new SelectionToggleItem
            {
                Value = region,
                Label = region,
                Description = "Added from the currently selected AWS profile",
                IsSelected = true
            });
        }
    }

    /// <summary>
    /// Collects the profiles' regions, trimmed, with blanks dropped, case-insensitive duplicates
    /// removed and the rest sorted. The preferred region is then put in front if it is missing.
    /// Example: regions " eu-west-1", "us-east-1", "EU-WEST-1" and "" with preferred "ap-south-1"
    /// give ap-south-1, eu-west-1, us-east-1.
    /// </summary>
    private static IReadOnlyList<string> DiscoverAwsRegions(IEnumerable<AwsProfileRecord> profiles, string? preferredRegion)
    {
        var discovered = profiles
            .Select(profile => profile.Region.Trim())
            .Where(region => !string.IsNullOrWhiteSpace(region))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(region => region, StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (!string.IsNullOrWhiteSpace(preferredRegion)
            && !discovered.Contains(preferredRegion, StringComparer.OrdinalIgnoreCase))
        {
            // The insert happens after sorting, so the preferred region stays first even when it
            // is out of alphabetical order. It is inserted as given, without trimming.
            discovered.Insert(0, preferredRegion);
        }

        // The fixed default is added only when no profile has a region and there is no non-blank
        // preferred region.
        if (discovered.Count == 0)
        {
            discovered.Add("us-east-1");
        }

        return discovered;
    }

    /// <summary>
    /// An empty list is left alone. Otherwise, if nothing is selected, the first item is switched
    /// on, so there is at least one selection whenever items exist.
    /// </summary>
    private static void EnsureAtLeastOneAwsSelection(ObservableCollection<SelectionToggleItem> items)
    {
        if (items.Count == 0 || items.Any(item => item.IsSelected))
        {
            return;
        }

        items[0].IsSelected = true;
    }

    private bool _isCameraToolsWindowOpen;

    private CameraDeviceInfo? _selectedCameraDevice;

    private bool _isVideoRecording;

    public bool IsCameraToolsWindowOpen
    {
        get => _isCameraToolsWindowOpen;
        set => SetProperty(ref _isCameraToolsWindowOpen, value);
    }

    public CameraDeviceInfo? SelectedCameraDevice
    {
        get => _selectedCameraDevice;
        set => SetProperty(ref _selectedCameraDevice, value);
    }

    public string CameraResolution
    {
        get => _cameraResolution;
        set => SetProperty(ref _cameraResolution, value);
    }

    public string CameraExposure
    {
        get => _cameraExposure;
        set => SetProperty(ref _cameraExposure, value);
    }

    public string CameraWhiteBalance
    {
        get => _cameraWhiteBalance;
        set => SetProperty(ref _cameraWhiteBalance, value);
    }

    public string CameraZoom
    {
        get => _cameraZoom;
        set => SetProperty(ref _cameraZoom, value);
    }

    public string CameraStatus
    {
        get => _cameraStatus;
        set => SetProperty(ref _cameraStatus, value);
    }

    public string? CameraPreviewImagePath
    {
        get => _cameraPreviewImagePath;
        set => SetProperty(ref _cameraPreviewImagePath, value);
    }

    public string? LastCapturedPhotoPath
    {
        get => _lastCapturedPhotoPath;
        set => SetProperty(ref _lastCapturedPhotoPath, value);
    }

    public string VideoResolution
    {
        get => _videoResolution;
        set => SetProperty(ref _videoResolution, value);
    }

    public string VideoZoom
    {
        get => _videoZoom;
        set => SetProperty(ref _videoZoom, value);
    }

    public string VideoStatus
    {
        get => _videoStatus;
        set => SetProperty(ref _videoStatus, value);
    }

    public string? VideoPreviewImagePath
    {
        get => _videoPreviewImagePath;
        set => SetProperty(ref _videoPreviewImagePath, value);
    }

    public string? LastRecordedVideoPath
    {
        get => _lastRecordedVideoPath;
        set => SetProperty(ref _lastRecordedVideoPath, value);
    }

    public bool IsVideoRecording
    {
        get => _isVideoRecording;
        set => SetProperty(ref _isVideoRecording, value);
    }

    public void OpenCameraToolsWindow()
    {
        IsSyncedDevicesWindowOpen = false;
        IsNetworkToolsWindowOpen = false;
        IsImageToolsWindowOpen = false;
        IsTextToolsWindowOpen = false;
        IsEncodingToolsWindowOpen = false;
        IsGeoToolsWindowOpen = false;
        IsAwsToolsWindowOpen = false;
        IsFileToolsWindowOpen = false;
        IsAudioToolsWindowOpen = false;
        IsMathToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsQaToolsWindowOpen = false;
        IsDailyToolsWindowOpen = false;
        IsCameraToolsWindowOpen = true;
    }

    public void CloseCameraToolsWindow()
    {
        IsCameraToolsWindowOpen = false;
    }

    /// <summary>
    /// Replaces the device list with the service's current list and selects the first device, which
    /// is null when none was found. It then writes matching messages to both the camera and the
    /// video status, and the video status names the selected device.
    /// </summary>
    public async Task RefreshCameraDevicesAsync()
    {
        var devices = await _cameraTools.GetAvailableVideoDevicesAsync();
        CameraDevices.Clear();
        foreach (var device in devices)
        {
            CameraDevices.Add(device);
        }

        SelectedCameraDevice = CameraDevices.FirstOrDefault();
        CameraStatus = CameraDevices.Count == 0
            ? "No camera devices were detected. On desktop hosts, Camera Tools currently expects ffmpeg access plus a discoverable webcam device."
            : $"Detected {CameraDevices.Count} camera device(s).";
        VideoStatus = CameraDevices.Count == 0
            ? "No camera devices were detected."
            : $"Ready to preview or record video using {SelectedCameraDevice?.DisplayName}.";
    }

    /// <summary>
    /// The current preview path is passed as the requested output path. The status always shows the
    /// result message, but the path changes only on success, so a failed capture keeps the last
    /// good image.
    /// </summary>
    public async Task<CameraOperationResult> CaptureCameraPreviewAsync()
    {
        var result = await _cameraTools.CapturePreviewFrameAsync(BuildCameraCaptureOptions(CameraPreviewImagePath));
        CameraStatus = result.Message;

        if (result.IsSuccess)
        {
            CameraPreviewImagePath = result.OutputPath;
        }

        return result;
    }

    /// <summary>
    /// On success the photo path also becomes the preview path, so the preview area shows the photo
    /// just taken.
    /// </summary>
    public async Task<CameraOperationResult> CapturePhotoAsync()
    {
        var result = await _cameraTools.CapturePhotoAsync(BuildCameraCaptureOptions(LastCapturedPhotoPath));
        CameraStatus = result.Message;

        if (result.IsSuccess)
        {
            LastCapturedPhotoPath = result.OutputPath;
            CameraPreviewImagePath = result.OutputPath;
        }

        return result;
    }

    public async Task<CameraOperationResult> CaptureVideoPreviewAsync()
    {
        var result = await _cameraTools.CaptureVideoPreviewFrameAsync(BuildVideoCaptureOptions(VideoPreviewImagePath));
        VideoStatus = result.Message;

        if (result.IsSuccess)
        {
            VideoPreviewImagePath = result.OutputPath;
        }

        return result;
    }

    /// <summary>
    /// The recording flag follows the start result, so a failed start leaves it false. The path of
    /// the last recording is passed as the requested output path.
    /// </summary>
    public async Task<CameraOperationResult> StartVideoRecordingAsync()
    {
        var result = await _cameraTools.StartVideoRecordingAsync(BuildVideoCaptureOptions(LastRecordedVideoPath));
        VideoStatus = result.Message;
        IsVideoRecording = result.IsSuccess;

        if (result.IsSuccess)
        {
            LastRecordedVideoPath = result.OutputPath;
        }

        return result;
    }

    /// <summary>
    /// The recording flag is cleared even when stopping fails. The saved path is replaced only with
    /// a successful result's output.
    /// </summary>
    public async Task<CameraOperationResult> StopVideoRecordingAsync()
    {
        var result = await _cameraTools.StopVideoRecordingAsync();
        VideoStatus = result.Message;
        IsVideoRecording = false;

        if (result.IsSuccess)
        {
            LastRecordedVideoPath = result.OutputPath;
        }

        return result;
    }

    /// <summary>
    /// With no device selected, the identifier is an empty string. The resolution, exposure, white
    /// balance and zoom strings are passed as entered, without parsing them here.
    /// </summary>
    private CameraCaptureOptions BuildCameraCaptureOptions(string? outputPath)
    {
        return new CameraCaptureOptions
        {
            DeviceIdentifier = SelectedCameraDevice?.DeviceIdentifier ?? string.Empty,
            Resolution = CameraResolution,
            Exposure = CameraExposure,
            WhiteBalance = CameraWhiteBalance,
            Zoom = CameraZoom,
            OutputPath = outputPath
        };
    }

    /// <summary>
    /// Video options carry only resolution and zoom from the video settings; exposure and white
    /// balance apply to still capture alone.
    /// </summary>
    private VideoCaptureOptions BuildVideoCaptureOptions(string? outputPath)
    {
        return new VideoCaptureOptions
        {
            DeviceIdentifier = SelectedCameraDevice?.DeviceIdentifier ?? string.Empty,
            Resolution = VideoResolution,
            Zoom = VideoZoom,
            OutputPath = outputPath
        };
    }

    private CancellationTokenSource? _connectivityMonitorCancellationSource;

    private Task? _connectivityMonitorTask;

    private bool _isConnectivityMonitorActive;

    private bool _isConnectivityMonitorPaused;

    /// <summary>
    /// SetProperty returns false when the value has not changed. The early return then skips the
    /// extra notification, and only a real change makes the view re-read
    /// CanStartConnectivityMonitor, which depends on the target.
    /// </summary>
    public string ConnectivityMonitorTarget
    {
        get => _connectivityMonitorTarget;
        set
        {
            if (!SetProperty(ref _connectivityMonitorTarget, value))
            {
                return;
            }

            OnPropertyChanged(nameof(CanStartConnectivityMonitor));
        }
    }

    public string ConnectivityMonitorIntervalSeconds
    {
        get => _connectivityMonitorIntervalSeconds;
        set
        {
            if (!SetProperty(ref _connectivityMonitorIntervalSeconds, value))
            {
                return;
            }

            OnPropertyChanged(nameof(CanStartConnectivityMonitor));
        }
    }

    public string ConnectivityMonitorOutputFilePath
    {
        get => _connectivityMonitorOutputFilePath;
        set
        {
            if (!SetProperty(ref _connectivityMonitorOutputFilePath, value))
            {
                return;
            }

            OnPropertyChanged(nameof(CanStartConnectivityMonitor));
        }
    }

    /// <summary>
    /// CanStartConnectivityMonitor needs at least one of the two record toggles on, so changing
    /// either one re-raises it.
    /// </summary>
    public bool ConnectivityMonitorRecordSuccess
    {
        get => _connectivityMonitorRecordSuccess;
        set
        {
            if (!SetProperty(ref _connectivityMonitorRecordSuccess, value))
            {
                return;
            }

            OnPropertyChanged(nameof(CanStartConnectivityMonitor));
        }
    }

    public bool ConnectivityMonitorRecordFailures
    {
        get => _connectivityMonitorRecordFailures;
        set
        {
            if (!SetProperty(ref _connectivityMonitorRecordFailures, value))
            {
                return;
            }

            OnPropertyChanged(nameof(CanStartConnectivityMonitor));
        }
    }

    public string ConnectivityMonitorStatus
    {
        get => _connectivityMonitorStatus;
        set => SetProperty(ref _connectivityMonitorStatus, value);
    }

    public string ConnectivityMonitorLastResult
    {
        get => _connectivityMonitorLastResult;
        set => SetProperty(ref _connectivityMonitorLastResult, value);
    }

    /// <summary>
    /// All four Can properties read this flag, so a real change calls the shared notifier for the
    /// monitor's command states.
    /// </summary>
    public bool IsConnectivityMonitorActive
    {
        get => _isConnectivityMonitorActive;
        set
        {
            if (!SetProperty(ref _isConnectivityMonitorActive, value))
            {
                return;
            }

            NotifyConnectivityMonitorCommandStates();
        }
    }

    public bool IsConnectivityMonitorPaused
    {
        get => _isConnectivityMonitorPaused;
        set
        {
            if (!SetProperty(ref _isConnectivityMonitorPaused, value))
            {
                return;
            }

            NotifyConnectivityMonitorCommandStates();
        }
    }

    /// <summary>
    /// Start is allowed only when the monitor is inactive, the target and output path are not
    /// blank, and at least one outcome is recorded. Example: a target and path set, success
    /// recording off and failure recording on gives true. With both toggles off it gives false. The
    /// interval text is not checked here.
    /// </summary>
    public bool CanStartConnectivityMonitor => !IsConnectivityMonitorActive
        && !string.IsNullOrWhiteSpace(ConnectivityMonitorTarget)
        && !string.IsNullOrWhiteSpace(ConnectivityMonitorOutputFilePath)
        && (ConnectivityMonitorRecordSuccess || ConnectivityMonitorRecordFailures);

    /// <summary>
    /// Pause and resume exclude each other while the monitor is active. When it is inactive, pause,
    /// resume and stop all report false.
    /// </summary>
    public bool CanPauseConnectivityMonitor => IsConnectivityMonitorActive && !IsConnectivityMonitorPaused;

    public bool CanResumeConnectivityMonitor => IsConnectivityMonitorActive && IsConnectivityMonitorPaused;

    public bool CanStopConnectivityMonitor => IsConnectivityMonitorActive;
}
