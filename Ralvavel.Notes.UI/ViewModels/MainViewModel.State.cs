/*
 * Holds the main view model's state: backing fields, bound collections, fixed choice lists and the
 * connectivity monitor's start, pause, resume and stop flow. Property setters go through
 * SetProperty, so only real changes raise notices, and some setters also update or re-announce
 * dependent properties. The monitor's cancellation source and loop task live in fields: Start
 * checks the configuration, then launches the loop without awaiting it, and Stop cancels that
 * source and awaits the task. Pausing only sets a flag, which the delay helpers poll in short
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.Core.Services;

namespace Ralvavel.Notes.UI.ViewModels;

public sealed partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// With an initial and maximum count of one, at most one caller can hold this gate at a time.
    /// </summary>
    private readonly SemaphoreSlim _syncSemaphore = new(1, 1);
    private string _selectedTitle = string.Empty;
    private string _selectedContent = string.Empty;
    private SyncMethod _selectedSyncMethod = SyncMethod.LocalFolder;
    private string _syncTarget = string.Empty;
    private string _syncApiKey = string.Empty;
    private string _deviceName = string.Empty;
    private bool _autoUpdateEnabled = true;
    private string _autoSyncIntervalMinutes = "1";
    private string _sharedFileImportPath = string.Empty;
    private readonly NetworkToolsService _networkTools = new();
    private readonly FoxHuntDiscoveryService _nearbyDeviceDiscovery = new();
    private string _networkTarget = string.Empty;
    private string _networkPort = "443";
    private string _networkOutput = "Choose a host or IP address, then run a network tool.";
    private string _networkWifiStatus = "Run a Wi-Fi and/or Bluetooth scan to capture nearby devices seen on this device.";
    private bool _networkScanIncludeWifi = true;
    private bool _networkScanIncludeBluetooth = true;
    private string _microphoneAudioStatus = "Enable microphone preview or start recording to begin.";
    private string _systemAudioStatus = "System speaker capture is hidden in this build.";
    private string _activeNoiseCancellationStatus = "Experimental active noise cancellation is off. Open the section below to start inverted microphone playback.";
    private string _toneGeneratorFrequency = "440";
    private string _selectedToneGeneratorWaveform = "Sine";
    private string _selectedToneGeneratorPreset = "Brown note";
    private string _toneGeneratorStatus = "Set a frequency, choose a waveform, or apply a preset to start generating audio.";
    private string _textToSpeechInput = "Hello from Ralvavel Utilities.";
    private string _textToSpeechStatus = "Type text and press Play to speak it aloud.";
    private string _speechToTextTranscript = string.Empty;
    private string _speechToTextStatus = "Press Start listening, then the app will watch the microphone for speech and append recognized text here.";
    private string _morseCodeInput = "SOS";
    private string _morseCodeEncodedText = "... --- ...";
    private string _morseCodeDecodedText = string.Empty;
    private string _morseCodeStatus = "Type text and play it as Morse code, or listen for Morse beeps through the microphone.";
    private string _lastMicrophoneRecordingPath = string.Empty;
    private string _lastSystemAudioRecordingPath = string.Empty;
    private readonly FileMonitorService _fileMonitor = new();
    private readonly List<string> _fileBrowserBackHistory = [];
    private string _fileMonitorPath = string.Empty;
    private string _fileMonitorStatus = "Choose a file and start monitoring to log any changes.";
    private string _fileBrowserPath = string.Empty;
    private string _fileBrowserStatus = "Browse files and folders from this device.";
    private readonly FoxHuntDiscoveryService _foxHuntDiscovery = new();
    private readonly FoxHuntService _foxHuntService = new();
    private readonly GeoToolsService _foxHuntGeoTools = new();
    /// <summary>
    /// Keys are compared ignoring case, so two target keys that differ only in letter case share a
    /// single sample list.
    /// </summary>
    private readonly Dictionary<string, List<FoxHuntSignalSample>> _foxHuntSamples = new(StringComparer.OrdinalIgnoreCase);
    private bool _foxHuntIncludeWifi = true;
    private bool _foxHuntIncludeBluetooth = true;
    private string _foxHuntLocationInput = string.Empty;
    private GeoCoordinateFormat _selectedFoxHuntLocationFormat = GeoCoordinateFormat.DecimalDegrees;
    private string _foxHuntStatus = "Choose Wi-Fi and/or Bluetooth, then scan for targets.";
    private string _foxHuntGpsStatus = "Device GPS is not available in this app host yet. Enter coordinates manually or reuse Geo Tools Location A.";
    private string _foxHuntEstimateSummary = "Take readings from different spots to build a rough estimate.";
    private string _foxHuntConfidenceText = "Confidence: unavailable";
    /// <summary>
    /// Starts as an empty plot that carries only a prompt, so the plot view has a snapshot to bind
    /// to before any reading is taken.
    /// </summary>
    private FoxHuntPlotSnapshot _foxHuntPlotSnapshot = FoxHuntPlotSnapshot.CreateEmpty("Take one or more readings to plot your movement.");
    private string _status = "Ready";
    private readonly AwsProfileService _awsProfiles = new();
    private string _awsProfileName = string.Empty;
    private string _awsAccessKeyId = string.Empty;
    private string _awsSecretAccessKey = string.Empty;
    private string _awsSessionToken = string.Empty;
    private string _awsRegion = "us-east-1";
    private string _awsOutputFormat = "json";
    private string _awsStatus = "Load or create an AWS profile.";
    private string _awsTestOutput = "Choose or create a profile, then test its credentials.";
    private string _dailyToolsStatus = "Save daily standups and keep synced to-dos with one-time or recurring schedules.";
    private string _standupSearchText = string.Empty;
    /// <summary>
    /// The date is formatted once, when the view model is built, using the invariant culture and
    /// local time, so it does not roll over on its own if the app stays open past midnight.
    /// </summary>
    private string _standupDateText = DateTime.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    private string _standupYesterdayText = string.Empty;
    private string _standupTodayText = string.Empty;
    private string _standupBlockersText = string.Empty;
    private string _todoSearchText = string.Empty;
    private string _todoTitle = string.Empty;
    private string _todoDetails = string.Empty;
    private DailyTodoRecurrence _selectedDailyTodoRecurrence = DailyTodoRecurrence.Daily;
    private bool _showCompletedTodoItems = true;
    private bool _showUncompletedTodoItems = true;
    private readonly NetworkChatService _networkChat = new();
    private readonly List<NetworkChatMessage> _clientNetworkChatMessages = [];
    private NetworkChatMode _selectedNetworkChatMode = NetworkChatMode.Server;
    private string _networkChatListenPort = "5050";
    private string _networkChatRemoteHost = "127.0.0.1";
    private string _networkChatRemotePort = "5050";
    private string _networkChatComposeText = string.Empty;
    private string _networkChatStatus = "Choose a chat mode, configure the endpoint fields, and activate the session.";
    private readonly PortScannerService _portScanner = new();
    private PortScanType _selectedPortScanType = PortScanType.PopularPorts;
    private string _portScanTargetInput = string.Empty;
    private string _portScanStartPort = "1";
    private string _portScanEndPort = "1024";
    private string _portScanTimeoutMilliseconds = "700";
    private string _portScanExportPath = string.Empty;
    private string _portScanStatus = "Choose a host, IP, CIDR block, or range, then start a scan.";
    private string _portScanProgressText = "No port scan is running.";
    private string _soundSamplesStatus = "Choose a sound sample to play it through the current device speaker.";
    private string _anagramStatus = "Enter letters to find words that can be made from them.";
    private string _scrabbleStatus = "Fill any known slots to find words that match those positions.";
    private string _mathToolsStatus = "Use the calculator or geometry helpers to work through quick math.";
    private string _awsSecretsStatus = "Refresh profiles, then choose profiles and regions to browse AWS Secrets Manager.";
    private string _awsSecretsOutput = "Choose profiles and regions, then click Browse secrets.";
    private string _timeToolsStatus = "Use timers, UTC and Julian conversions, date differences, and calendar conversions.";
    private readonly CameraToolsService _cameraTools = new();
    private string _cameraResolution = "1280x720";
    private string _cameraExposure = "0";
    private string _cameraWhiteBalance = "6500";
    private string _cameraZoom = "1.0";
    private string _cameraStatus = "Refresh devices to start using Camera Tools.";
    private string _cameraPreviewImagePath = string.Empty;
    private string _lastCapturedPhotoPath = string.Empty;
    private string _videoResolution = "1280x720";
    private string _videoZoom = "1.0";
    private string _videoStatus = "Refresh devices to start using Video Tools.";
    private string _videoPreviewImagePath = string.Empty;
    private string _lastRecordedVideoPath = string.Empty;
    private readonly ConnectivityMonitorService _connectivityMonitor = new();
    private string _connectivityMonitorTarget = string.Empty;
    private string _connectivityMonitorIntervalSeconds = "30";
    /// <summary>
    /// The default path is computed once at construction, by the static builder further down, which
    /// is why that builder has to be static.
    /// </summary>
    private string _connectivityMonitorOutputFilePath = BuildDefaultConnectivityMonitorOutputPath();
    private bool _connectivityMonitorRecordSuccess = true;
    private bool _connectivityMonitorRecordFailures = true;
    private string _connectivityMonitorStatus = "Enter a host or IP, pick an output file, and start monitoring.";
    private string _connectivityMonitorLastResult = "No connectivity checks have run yet.";
    /// <summary>
    /// The sync method setter reads this to look up the configured target for the newly chosen
    /// method.
    /// </summary>
    private readonly NotesWorkspace _workspace;
    /// <summary>
    /// Until this is set, changing the sync method leaves SyncTarget as it is instead of loading
    /// the workspace's stored target.
    /// </summary>
    private bool _hasLoaded;
    private Note? _selectedNote;
    private CancellationTokenSource? _autoSyncCancellationSource;
    private Task? _autoSyncTask;
    private bool _isNetworkToolRunning;
    private bool _isAwsToolRunning;
    private AwsProfileRecord? _selectedAwsProfile;
    private StandupEntry? _selectedStandupEntry;
    private DailyTodoItem? _selectedDailyTodoItem;
    private bool _isFileMonitorActive;
    private FileBrowserLocationDisplayItem? _selectedFileBrowserLocation;
    private FileBrowserEntryDisplayItem? _selectedFileBrowserEntry;
    private bool _isNotesWindowOpen;
    private bool _isSharedFilesWindowOpen;
    private bool _isSettingsWindowOpen;
    private bool _isSyncedDevicesWindowOpen;
    private bool _isNetworkToolsWindowOpen;
    private bool _isImageToolsWindowOpen;
    private bool _isTextToolsWindowOpen;
    private bool _isEncodingToolsWindowOpen;
    private bool _isGeoToolsWindowOpen;
    private bool _isAwsToolsWindowOpen;
    private bool _isFileToolsWindowOpen;
    private bool _isDailyToolsWindowOpen;
    private bool _isMathToolsWindowOpen;
    private bool _isAnagramWindowOpen;
    private bool _isScrabbleWindowOpen;
    private bool _isQaToolsWindowOpen;

    public ObservableCollection<Note> Notes { get; } = [];

    public ObservableCollection<SyncedDeviceDisplayItem> SyncedDevices { get; } = [];
    public ObservableCollection<SharedFileItem> SharedFiles { get; } = [];
    public ObservableCollection<WifiAccessPointDisplayItem> WifiAccessPoints { get; } = [];
    public ObservableCollection<AwsProfileRecord> AwsProfiles { get; } = [];
    public ObservableCollection<AwsSecretSummary> AwsSecretEntries { get; } = [];
    public ObservableCollection<SelectionToggleItem> AwsSecretProfileSelections { get; } = [];
    public ObservableCollection<SelectionToggleItem> AwsSecretRegionSelections { get; } = [];
    public ObservableCollection<FoxHuntTargetDisplayItem> FoxHuntTargets { get; } = [];
    public ObservableCollection<FoxHuntReadingDisplayItem> FoxHuntReadings { get; } = [];
    public ObservableCollection<NetworkChatMessageDisplayItem> NetworkChatMessages { get; } = [];
    public ObservableCollection<PortScanFindingDisplayItem> PortScanFindings { get; } = [];
    public ObservableCollection<string> AnagramResults { get; } = [];
    public ObservableCollection<string> ScrabbleResults { get; } = [];
    public ObservableCollection<FileMonitorLogEntryDisplayItem> FileMonitorLogEntries { get; } = [];
    public ObservableCollection<FileBrowserLocationDisplayItem> FileBrowserLocations { get; } = [];
    public ObservableCollection<FileBrowserEntryDisplayItem> FileBrowserEntries { get; } = [];
    public ObservableCollection<StandupEntry> Standups { get; } = [];
    public ObservableCollection<DailyTodoItem> DailyTodoItems { get; } = [];
    public ObservableCollection<CameraDeviceInfo> CameraDevices { get; } = [];
    /// <summary>
    /// The defaults "Sine" and "Brown note" are the first entries of the waveform and preset lists.
    /// Three preset names ("Brown noise", "White noise", "Shepard tone") also appear as waveform
    /// names, but "Brown note" is only a preset.
    /// </summary>
    public IReadOnlyList<string> AvailableToneGeneratorWaveforms { get; } =
    [
        "Sine",
        "Square",
        "Triangle",
        "Sawtooth",
        "White noise",
        "Pink noise",
        "Brown noise",
        "Shepard tone"
    ];
    public IReadOnlyList<string> AvailableToneGeneratorPresets { get; } =
    [
        "Brown note",
        "Brown noise",
        "White noise",
        "Shepard tone"
    ];
    /// <summary>
    /// Each entry maps a character to dots and dashes, listing A to Z and then 1 to 9 and 0. For
    /// example, the default encoded text "... --- ..." is the S, O and S entries joined by single
    /// spaces, which matches the default input "SOS".
    /// </summary>
    public IReadOnlyList<MorseCodeEntry> AvailableMorseCodeReference { get; } =
    [
        new MorseCodeEntry('A', ".-"),
        new MorseCodeEntry('B', "-..."),
        new MorseCodeEntry('C', "-.-."),
        new MorseCodeEntry('D', "-.."),
        new MorseCodeEntry('E', "."),
        new MorseCodeEntry('F', "..-."),
        new MorseCodeEntry('G', "--."),
        new MorseCodeEntry('H', "...."),
        new MorseCodeEntry('I', ".."),
        new MorseCodeEntry('J', ".---"),
        new MorseCodeEntry('K', "-.-"),
        new MorseCodeEntry('L', ".-.."),
        new MorseCodeEntry('M', "--"),
        new MorseCodeEntry('N', "-."),
        new MorseCodeEntry('O', "---"),
        new MorseCodeEntry('P', ".--."),
        new MorseCodeEntry('Q', "--.-"),
        new MorseCodeEntry('R', ".-."),
        new MorseCodeEntry('S', "..."),
        new MorseCodeEntry('T', "-"),
        new MorseCodeEntry('U', "..-"),
        new MorseCodeEntry('V', "...-"),
        new MorseCodeEntry('W', ".--"),
        new MorseCodeEntry('X', "-..-"),
        new MorseCodeEntry('Y', "-.--"),
        new MorseCodeEntry('Z', "--.."),
        new MorseCodeEntry('1', ".----"),
        new MorseCodeEntry('2', "..---"),
        new MorseCodeEntry('3', "...--"),
        new MorseCodeEntry('4', "....-"),
        new MorseCodeEntry('5', "....."),
        new MorseCodeEntry('6', "-...."),
        new MorseCodeEntry('7', "--..."),
        new MorseCodeEntry('8', "---.."),
        new MorseCodeEntry('9', "----."),
        new MorseCodeEntry('0', "-----")
    ];
    /// <summary>
    /// Enum.GetValues returns a new array, which implements IReadOnlyList, once per view model,
    /// listing every value the enum declares.
    /// </summary>
    public IReadOnlyList<SyncMethod> AvailableSyncMethods { get; } = Enum.GetValues<SyncMethod>();
    public IReadOnlyList<DailyTodoRecurrence> AvailableDailyTodoRecurrences { get; } = Enum.GetValues<DailyTodoRecurrence>();
    public IReadOnlyList<GeoCoordinateFormat> AvailableFoxHuntCoordinateFormats { get; } = Enum.GetValues<GeoCoordinateFormat>();
    public IReadOnlyList<NetworkChatMode> AvailableNetworkChatModes { get; } = Enum.GetValues<NetworkChatMode>();
    public IReadOnlyList<PortScanType> AvailablePortScanTypes { get; } = Enum.GetValues<PortScanType>();

    /// <summary>
    /// Wires both BLE and P2P to the shared no-op instances, for hosts without real BLE or P2P.
    /// </summary>
    public MainViewModel(NotesWorkspace workspace)
        : this(workspace, NoopBleSignalService.Shared, NoopP2PConnectionService.Shared)
    {
    }

    /// <summary>
    /// Picking a note copies its title and content into the editable fields, and a null selection
    /// clears both to empty strings.
    /// </summary>
    public Note? SelectedNote
    {
        get => _selectedNote;
        set
        {
            // SetProperty returns false when the new value equals the current one, so selecting
            // the note that is already selected keeps any unsaved edits in the title and content
            // fields.
            if (!SetProperty(ref _selectedNote, value))
            {
                return;
            }

            SelectedTitle = value?.Title ?? string.Empty;
            SelectedContent = value?.Content ?? string.Empty;
        }
    }

    public string SelectedTitle
    {
        get => _selectedTitle;
        set => SetProperty(ref _selectedTitle, value);
    }

    public string SelectedContent
    {
        get => _selectedContent;
        set => SetProperty(ref _selectedContent, value);
    }

    /// <summary>
    /// A change of method replaces SyncTarget with the workspace's stored target once loading is
    /// done. Any text typed into the target field for the previous method is overwritten.
    /// </summary>
    public SyncMethod SelectedSyncMethod
    {
        get => _selectedSyncMethod;
        set
        {
            // Returning here when the value is unchanged also skips the workspace lookup and the
            // extra notices below.
            if (!SetProperty(ref _selectedSyncMethod, value))
            {
                return;
            }

            if (_hasLoaded)
            {
                SyncTarget = _workspace.GetConfiguredTarget(value);
            }

            // These two properties are computed from the selected method and have no setters of
            // their own, so bound views only re-read them when these notices are raised.
            OnPropertyChanged(nameof(SyncTargetPlaceholder));
            OnPropertyChanged(nameof(IsSyncApiKeyVisible));
        }
    }
    public string SyncTarget
    {
        get => _syncTarget;
        set => SetProperty(ref _syncTarget, value);
    }

    public string SyncApiKey
    {
        get => _syncApiKey;
        set => SetProperty(ref _syncApiKey, value);
    }

    /// <summary>
    /// The API key field is shown only for the Ralvavel Utilities site. The selected method's setter raises the
    /// change notice for this property.
    /// </summary>
    public bool IsSyncApiKeyVisible => SelectedSyncMethod == SyncMethod.RalvavelUtilitiesSite;

    public string DeviceName
    {
        get => _deviceName;
        set => SetProperty(ref _deviceName, value);
    }

    /// <summary>
    /// Does nothing unless the monitor is active and not already paused. Otherwise it only sets the
    /// flag that the wait helpers poll, so it finishes at once and returns a completed task.
    /// </summary>
    public Task PauseConnectivityMonitorAsync()
    {
        if (!IsConnectivityMonitorActive || IsConnectivityMonitorPaused)
        {
            return Task.CompletedTask;
        }

        IsConnectivityMonitorPaused = true;
        ConnectivityMonitorStatus = "Connectivity monitor paused. Click Resume to continue logging checks.";
        Status = ConnectivityMonitorStatus;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing unless the monitor is active and currently paused. Clearing the flag lets the
    /// polling in the wait helper continue within about 250 ms.
    /// </summary>
    public Task ResumeConnectivityMonitorAsync()
    {
        if (!IsConnectivityMonitorActive || !IsConnectivityMonitorPaused)
        {
            return Task.CompletedTask;
        }

        IsConnectivityMonitorPaused = false;
        // The interval in this message comes from the current text field, not from the interval
        // passed to the running loop. For example, if the field now reads "abc", the message says
        // 30, the fallback, whatever value the loop was started with.
        ConnectivityMonitorStatus = $"Connectivity monitor resumed for {ConnectivityMonitorTarget.Trim()} with {ParseConnectivityMonitorIntervalSecondsOrDefault()}-second checks.";
        Status = ConnectivityMonitorStatus;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Refuses a second start while active, then checks the settings. The loop runs without being
    /// awaited here, so this method returns as soon as the loop starts and its state is stored.
    /// </summary>
    public async Task StartConnectivityMonitorAsync()
    {
        if (IsConnectivityMonitorActive)
        {
            ConnectivityMonitorStatus = "Connectivity monitor is already running. Pause or stop it before starting again.";
            return;
        }

        if (!TryGetConnectivityMonitorConfiguration(out var target, out var interval, out var outputPath))
        {
            return;
        }

        // The record flags are copied into locals and passed by value, so ticking or clearing the
        // checkboxes later does not change what the running loop records.
        var recordSuccess = ConnectivityMonitorRecordSuccess;
        var recordFailures = ConnectivityMonitorRecordFailures;
        var cancellationSource = new CancellationTokenSource();
        // The source is stored before the loop starts so that Stop can cancel it even if Stop is
        // called while this method is still running.
        _connectivityMonitorCancellationSource = cancellationSource;
        _connectivityMonitorTask = RunConnectivityMonitorLoopAsync(
            target,
            interval,
            outputPath,
            recordSuccess,
            recordFailures,
            cancellationSource);

        IsConnectivityMonitorActive = true;
        IsConnectivityMonitorPaused = false;
        ConnectivityMonitorStatus = $"Connectivity monitor started for {target}. Results will append to {outputPath}.";
        Status = ConnectivityMonitorStatus;
        // Awaiting a completed task only keeps the async signature. The loop task itself is
        // observed only when Stop awaits it.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Cancels the loop and waits for it to end, treating cancellation as a normal end. Any other
    /// exception from the loop leaves this method after the finally block has reset the monitor
    /// state.
    /// </summary>
    public async Task StopConnectivityMonitorAsync()
    {
        var cancellationSource = _connectivityMonitorCancellationSource;
        var monitorTask = _connectivityMonitorTask;

        // With no source stored there is nothing to cancel, so only the flags are reset. The
        // command states are announced explicitly here because this path sets no status text.
        if (cancellationSource is null)
        {
            IsConnectivityMonitorActive = false;
            IsConnectivityMonitorPaused = false;
            NotifyConnectivityMonitorCommandStates();
            return;
        }

        try
        {
            cancellationSource.Cancel();
            if (monitorTask is not null)
            {
                await monitorTask;
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // The fields are cleared only if they still hold the source this call captured, so a
            // newer source stored while this method awaited the old task is left in place.
            if (ReferenceEquals(_connectivityMonitorCancellationSource, cancellationSource))
            {
                _connectivityMonitorCancellationSource = null;
                _connectivityMonitorTask = null;
            }

            // The source is disposed after the loop has finished, because the loop's delays still
            // use its token until they throw.
            cancellationSource.Dispose();
            IsConnectivityMonitorActive = false;
            IsConnectivityMonitorPaused = false;
            ConnectivityMonitorStatus = "Connectivity monitor stopped.";
            Status = ConnectivityMonitorStatus;
        }
    }

    /// <summary>
    /// Waits until a fixed end time, in steps of at most one second, checking for cancellation and
    /// for a pause before each step. Paused time counts toward the interval. For example, with a
    /// 30-second interval paused from second 5 to second 15, the wait ends at second 30 of wall
    /// time, not second 40. If the pause outlasts the interval, the wait ends as soon as the
    /// monitor is resumed.
    /// </summary>
    private async Task DelayWithPauseAsync(TimeSpan interval, CancellationToken cancellationToken)
    {
        var endUtc = DateTimeOffset.UtcNow.Add(interval);
        while (DateTimeOffset.UtcNow < endUtc)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await WaitWhileConnectivityMonitorPausedAsync(cancellationToken);

            var remaining = endUtc - DateTimeOffset.UtcNow;
            // The last step is shortened to whatever time is left. For example, 2.4 seconds left
            // gives steps of 1 s, 1 s and 0.4 s.
            var delay = remaining > TimeSpan.FromSeconds(1)
                ? TimeSpan.FromSeconds(1)
                : remaining;
            // The clock can pass the end time between the loop check and this point, giving zero
            // or a negative value, and Task.Delay does not accept a negative delay.
            if (delay <= TimeSpan.Zero)
            {
                break;
            }

            await Task.Delay(delay, cancellationToken);
        }
    }

    /// <summary>
    /// Polls the pause flag every 250 ms. Cancellation surfaces either from the token check or from
    /// Task.Delay, and TaskCanceledException derives from OperationCanceledException, so Stop's
    /// catch handles both.
    /// </summary>
    private async Task WaitWhileConnectivityMonitorPausedAsync(CancellationToken cancellationToken)
    {
        while (IsConnectivityMonitorPaused)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Delay(250, cancellationToken);
        }
    }

    /// <summary>
    /// Checks, in order, the target, the interval, the path, the record options and whether the
    /// path resolves. The first failure sets the status and returns false. On failure, target may
    /// still hold the trimmed text, while interval and outputPath keep their defaults.
    /// </summary>
    private bool TryGetConnectivityMonitorConfiguration(out string target, out TimeSpan interval, out string outputPath)
    {
        target = ConnectivityMonitorTarget.Trim();
        interval = TimeSpan.Zero;
        outputPath = string.Empty;

        if (string.IsNullOrWhiteSpace(target))
        {
            ConnectivityMonitorStatus = "Enter a host name or IP address to monitor.";
            Status = ConnectivityMonitorStatus;
            return false;
        }

        // NumberStyles.Integer allows surrounding spaces and a leading sign. So " 30 " parses to
        // 30, while "1.5", "0" and "-5" are all rejected.
        if (!int.TryParse(ConnectivityMonitorIntervalSeconds, NumberStyles.Integer, CultureInfo.InvariantCulture, out var intervalSeconds) || intervalSeconds <= 0)
        {
            ConnectivityMonitorStatus = "Enter a whole-number interval greater than 0 seconds.";
            Status = ConnectivityMonitorStatus;
            return false;
        }

        outputPath = ConnectivityMonitorOutputFilePath.Trim();
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            ConnectivityMonitorStatus = "Choose a file path where monitor results should be saved.";
            Status = ConnectivityMonitorStatus;
            return false;
        }

        // At least one outcome type must be recorded. With both unticked, every result would be
        // skipped by ShouldRecordConnectivityResult.
        if (!ConnectivityMonitorRecordSuccess && !ConnectivityMonitorRecordFailures)
        {
            ConnectivityMonitorStatus = "Check Record success and/or Record failures so the monitor knows what to save.";
            Status = ConnectivityMonitorStatus;
            return false;
        }

        try
        {
            // GetFullPath resolves a relative path against the process's current directory. For
            // example, "log.tsv" becomes a file in that directory.
            outputPath = Path.GetFullPath(outputPath);
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            ConnectivityMonitorStatus = exception.Message;
            Status = "Connectivity monitor needs a valid output path.";
            return false;
        }

        // The resolved absolute path is written back to the bound field, so the user sees the
        // exact file that will be appended to.
        ConnectivityMonitorOutputFilePath = outputPath;
        interval = TimeSpan.FromSeconds(intervalSeconds);
        return true;
    }

    private int ParseConnectivityMonitorIntervalSecondsOrDefault()
    {
        // Falls back to 30 seconds, the field's default, when the text is not a positive whole
        // number, so status messages always show a usable number.
        return int.TryParse(ConnectivityMonitorIntervalSeconds, NumberStyles.Integer, CultureInfo.InvariantCulture, out var intervalSeconds) &&
               intervalSeconds > 0
            ? intervalSeconds
            : 30;
    }

    private static bool ShouldRecordConnectivityResult(ConnectivityMonitorResult result, bool recordSuccess, bool recordFailures)
    {
        // The result's success flag decides which of the two record options applies to it.
        return result.IsSuccess ? recordSuccess : recordFailures;
    }

    /// <summary>
    /// Builds the multi-line summary shown after a check. The timestamp is converted from UTC to
    /// local time, and the round-trip time uses invariant formatting. For example, 12 gives
    /// "Roundtrip: 12 ms" and no value gives "Unavailable". The last line says whether the result
    /// was written to the file or skipped.
    /// </summary>
    private static string BuildConnectivityMonitorResultText(ConnectivityMonitorResult result, bool recordedToFile, string outputPath)
    {
        var lines = new[]
        {
            "Connectivity Monitor",
            $"Checked: {result.CheckedUtc.ToLocalTime():yyyy-MM-dd HH:mm:ss}",
            "Target: " + result.Target,
            "Outcome: " + (result.IsSuccess ? "Success" : "Failure"),
            "Status: " + result.Status,
            "Address: " + result.Address,
            "Roundtrip: " + (result.RoundtripMilliseconds.HasValue
                ? $"{result.RoundtripMilliseconds.Value.ToString(CultureInfo.InvariantCulture)} ms"
                : "Unavailable"),
            "Message: " + result.Message,
            recordedToFile
                ? "Recorded to: " + outputPath
                : "Recorded to: skipped because this outcome type is not selected"
        };

        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Tries the Documents folder, then local application data, then the app's base directory.
    /// GetFolderPath returns an empty string when a special folder is not available, which is what
    /// the blank checks catch. The folder itself is not created here.
    /// </summary>
    private static string BuildDefaultConnectivityMonitorOutputPath()
    {
        var baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        if (string.IsNullOrWhiteSpace(baseFolder))
        {
            baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        if (string.IsNullOrWhiteSpace(baseFolder))
        {
            baseFolder = AppContext.BaseDirectory;
        }

        return Path.Combine(baseFolder, "RalvavelUtilities", "connectivity-monitor.tsv");
    }

    /// <summary>
    /// Raises change notices for all four Can properties, so controls bound to them re-check
    /// whether start, pause, resume and stop are allowed.
    /// </summary>
    private void NotifyConnectivityMonitorCommandStates()
    {
        OnPropertyChanged(nameof(CanStartConnectivityMonitor));
        OnPropertyChanged(nameof(CanPauseConnectivityMonitor));
        OnPropertyChanged(nameof(CanResumeConnectivityMonitor));
        OnPropertyChanged(nameof(CanStopConnectivityMonitor));
    }
}
