using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.Core.Storage;
using Ralvavel.Notes.Core.Sync;
using Ralvavel.Notes.Core.SystemInfo;
using System.Security.Cryptography;
using System.Text;

namespace Ralvavel.Notes.Core.Services;

using Note = Ralvavel.Notes.Core.Models.Note;

public sealed class NotesWorkspace
{
    /// <summary>
    /// Supplies DataRoot for the shared-files folder and device collection, and receives the full
    /// State after every change.
    /// </summary>
    private readonly LocalNoteStore _store;
    /// <summary>
    /// Keyed by each provider's Method; ToDictionary throws on a duplicate Method, so at most one
    /// provider exists per SyncMethod.
    /// </summary>
    private readonly IReadOnlyDictionary<SyncMethod, ISyncProvider> _providers;

    /// <summary>
    /// Starts as an empty instance until InitializeAsync swaps in the loaded state; only this class
    /// can replace it.
    /// </summary>
    public WorkspaceState State { get; private set; } = new();

    public NotesWorkspace(LocalNoteStore store, IEnumerable<ISyncProvider> providers)
    {
        _store = store;
        _providers = providers.ToDictionary(provider => provider.Method);
    }

    /// <summary>
    /// Registers one provider for each of the three SyncMethod values that GetConfiguredTarget
    /// maps.
    /// </summary>
    public static NotesWorkspace CreateDefault(string dataRoot)
    {
        var store = new LocalNoteStore(dataRoot);
        var providers = new ISyncProvider[]
        {
            new LocalFolderSyncProvider(),
            new RalvavelUtilitiesSiteSyncProvider(),
            new SftpSyncProvider()
        };

        return new NotesWorkspace(store, providers);
    }

    /// <summary>
    /// The device name must be settled before EnsureNoteStorageFileNames and UpsertCurrentDevice
    /// run, because both read it through GetConfiguredDeviceName.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        State = await _store.LoadAsync(cancellationToken);

        if (string.IsNullOrWhiteSpace(State.DeviceId))
        {
            // The "N" format gives 32 hex digits without hyphens; this id keys this device's
            // SyncedDevice record and stamps every snapshot it pushes.
            State.DeviceId = Guid.NewGuid().ToString("N");
        }

        if (State.Sync.AutoSyncIntervalMinutes < 0)
        {
            // Applies the same floor of 0 that SaveSyncSettingsAsync uses.
            State.Sync.AutoSyncIntervalMinutes = 0;
        }

        // Loaded state may carry null lists here; filling them keeps later Where and Add calls
        // from failing.
        State.Standups ??= [];
        State.DailyTodoItems ??= [];

        if (string.IsNullOrWhiteSpace(State.Sync.DeviceName))
        {
            State.Sync.DeviceName = DeviceSnapshotCollector.GetSystemDeviceName();
        }

        // Backfills names before the welcome note is added, so the counter in
        // BuildNoteStorageFileName sees every existing name.
        EnsureNoteStorageFileNames();

        // Makes sure the blob folder exists before any import or pull writes into it; the call
        // does nothing if the folder is already there.
        Directory.CreateDirectory(GetSharedFilesRoot());
        // Stamps the device with the last sync time when there is one, so loading without syncing
        // does not move this device's LastSeenUtc forward.
        UpsertCurrentDevice(State.LastSyncedUtc ?? DateTimeOffset.UtcNow);

        // Count includes soft-deleted notes, so the welcome note appears only when the list holds
        // no notes at all.
        if (State.Notes.Count == 0)
        {
            var createdUtc = DateTimeOffset.UtcNow;
            var storageFileName = BuildNoteStorageFileName(createdUtc, GetConfiguredDeviceName());

            State.Notes.Add(new Note
            {
                StorageFileName = storageFileName,
                Title = "Welcome to Ralvavel Notes",
                Content = "This project is local-first. Configure a sync target when you want another device to pull your notes.",
                CreatedUtc = createdUtc,
                UpdatedUtc = createdUtc
            });
        }

        // Saves on every start so the generated id, the clamped interval and the backfilled names
        // are persisted.
        await _store.SaveAsync(State, cancellationToken);
    }

    /// <summary>
    /// Newest edit comes first. The list is new, but its items are the same objects held in State,
    /// so editing them changes State without a save.
    /// </summary>
    public IReadOnlyList<Note> GetActiveNotes() =>
        State.Notes
            .Where(note => note.DeletedUtc is null)
            .OrderByDescending(note => note.UpdatedUtc)
            .ToList();

    /// <summary>
    /// Sorts by display name ignoring case; entries with the same name put the most recently
    /// updated first.
    /// </summary>
    public IReadOnlyList<SharedFileItem> GetSharedFiles() =>
        State.SharedFiles
            .OrderBy(sharedFile => sharedFile.FileName, StringComparer.OrdinalIgnoreCase)
            .ThenByDescending(sharedFile => sharedFile.UpdatedUtc)
            .ToList();

    /// <summary>
    /// Puts the most recently seen device first and breaks ties by name, ignoring case.
    /// </summary>
    public IReadOnlyList<SyncedDevice> GetSyncedDevices() =>
        State.SyncedDevices
            .OrderByDescending(device => device.LastSeenUtc)
            .ThenBy(device => device.DeviceName, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Descending on HasValue puts points that have a reading from the latest scan first. Within
    /// that group, stronger signals come first. Points without a reading all map to -1 and tie, so
    /// they fall through to the most recently seen, then to name. For example, readings 80, null
    /// and 40 come out as 80, 40, null.
    /// </summary>
    public IReadOnlyList<WifiAccessPointObservation> GetWifiAccessPoints() =>
        State.WifiAccessPoints
            .OrderByDescending(accessPoint => accessPoint.CurrentSignalStrengthPercent.HasValue)
            .ThenByDescending(accessPoint => accessPoint.CurrentSignalStrengthPercent ?? -1)
            .ThenByDescending(accessPoint => accessPoint.LastSeenUtc)
            .ThenBy(accessPoint => accessPoint.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();

    public IReadOnlyList<StandupEntry> GetActiveStandups() =>
        State.Standups
            .Where(standup => standup.DeletedUtc is null)
            .OrderByDescending(standup => standup.StandupDate)
            .ThenByDescending(standup => standup.UpdatedUtc)
            .ToList();

    /// <summary>
    /// false sorts before true, so open items come first. One-time items (0) come before recurring
    /// ones (1), then the list is ordered by title ignoring case, then by newest edit.
    /// </summary>
    public IReadOnlyList<DailyTodoItem> GetActiveDailyTodoItems() =>
        State.DailyTodoItems
            .Where(todo => todo.DeletedUtc is null)
            .OrderBy(todo => todo.IsCompleted)
            .ThenBy(todo => todo.Recurrence == DailyTodoRecurrence.OneTime ? 0 : 1)
            .ThenBy(todo => todo.Title, StringComparer.OrdinalIgnoreCase)
            .ThenByDescending(todo => todo.UpdatedUtc)
            .ToList();

    /// <summary>
    /// Returns the one target string stored for the method; any other value gives an empty string.
    /// </summary>
    public string GetConfiguredTarget(SyncMethod method) => method switch
    {
        SyncMethod.LocalFolder => State.Sync.LocalFolderPath,
        SyncMethod.RalvavelUtilitiesSite => State.Sync.RalvavelUtilitiesSiteUrl,
        SyncMethod.Sftp => State.Sync.SftpHost,
        _ => string.Empty
    };

    /// <summary>
    /// Throws when the stored blob name does not resolve to a path inside the shared-files folder.
    /// </summary>
    public string GetLocalSharedFilePath(SharedFileItem sharedFile) =>
        TryGetLocalSharedFilePath(sharedFile, out var localPath)
            ? localPath
            : throw new InvalidOperationException("The shared file name does not resolve inside the shared files folder.");

    public string CurrentDeviceId => State.DeviceId;

    /// <summary>
    /// Only the chosen method's target is overwritten; targets saved for the other methods are
    /// kept. target must not be null because Trim is called on it. The API key is stored only for
    /// the site method, and a null key becomes empty.
    /// </summary>
    public async Task SaveSyncSettingsAsync(
        SyncMethod method,
        string deviceName,
        string target,
        string siteApiKey,
        bool autoUpdateEnabled,
        int autoSyncIntervalMinutes,
        CancellationToken cancellationToken = default)
    {
        State.Sync.PreferredMethod = method;
        // A blank name falls back to the system name and is stored, so later note file names and
        // device records use it.
        State.Sync.DeviceName = string.IsNullOrWhiteSpace(deviceName)
            ? DeviceSnapshotCollector.GetSystemDeviceName()
            : deviceName.Trim();
        State.Sync.AutoUpdateEnabled = autoUpdateEnabled;
        // Negative values are clamped, for example -5 becomes 0.
        State.Sync.AutoSyncIntervalMinutes = Math.Max(0, autoSyncIntervalMinutes);

        switch (method)
        {
            case SyncMethod.LocalFolder:
                State.Sync.LocalFolderPath = target.Trim();
                break;
            case SyncMethod.RalvavelUtilitiesSite:
                State.Sync.RalvavelUtilitiesSiteUrl = target.Trim();
                State.Sync.RalvavelUtilitiesSiteApiKey = siteApiKey?.Trim() ?? string.Empty;
                break;
            case SyncMethod.Sftp:
                State.Sync.SftpHost = target.Trim();
                break;
        }

        await _store.SaveAsync(State, cancellationToken);
    }

    public async Task SaveDailyTodoVisibilityAsync(
        bool showCompletedItems,
        bool showUncompletedItems,
        CancellationToken cancellationToken = default)
    {
        State.ShowCompletedTodoItems = showCompletedItems;
        State.ShowUncompletedTodoItems = showUncompletedItems;
        await _store.SaveAsync(State, cancellationToken);
    }

    /// <summary>
    /// The title defaults to the storage file name without ".txt", so a new note shows its
    /// timestamp-device-counter stem until it is renamed.
    /// </summary>
    public async Task<Note> CreateNoteAsync(CancellationToken cancellationToken = default)
    {
        var createdUtc = DateTimeOffset.UtcNow;
        var storageFileName = BuildNoteStorageFileName(createdUtc, GetConfiguredDeviceName());

        var note = new Note
        {
            StorageFileName = storageFileName,
            Title = Path.GetFileNameWithoutExtension(storageFileName),
            Content = string.Empty,
            CreatedUtc = createdUtc,
            UpdatedUtc = createdUtc
        };

        State.Notes.Add(note);
        await _store.SaveAsync(State, cancellationToken);
        // Returns a copy, so caller edits do not reach State; changes must go through
        // SaveNoteAsync.
        return Clone(note);
    }

    /// <summary>
    /// Copies the file into the shared-files folder under a new GUID name that keeps the source
    /// extension. The user-facing FileName keeps the original name, so two imports of the same file
    /// become two separate entries.
    /// </summary>
    public async Task<SharedFileItem> ImportSharedFileAsync(string sourcePath, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(sourcePath))
        {
            throw new ArgumentException("A file path is required.", nameof(sourcePath));
        }

        // Relative paths resolve against the process's current directory.
        var fullSourcePath = Path.GetFullPath(sourcePath.Trim());
        if (!File.Exists(fullSourcePath))
        {
            throw new FileNotFoundException("The selected file does not exist.", fullSourcePath);
        }

        // Called again because the folder may have been removed since start-up; the call does
        // nothing if the folder exists.
        Directory.CreateDirectory(GetSharedFilesRoot());

        var extension = Path.GetExtension(fullSourcePath);
        var blobFileName = $"{Guid.NewGuid():N}{extension}";
        var localPath = Path.Combine(GetSharedFilesRoot(), blobFileName);

        // The copy happens before State changes. If hashing or saving throws, the blob stays on
        // disk without a matching entry.
        File.Copy(fullSourcePath, localPath, overwrite: true);

        var importedFile = new SharedFileItem
        {
            FileName = Path.GetFileName(fullSourcePath),
            BlobFileName = blobFileName,
            SizeBytes = new FileInfo(localPath).Length,
            ContentHash = await ComputeHashAsync(localPath, cancellationToken),
            UpdatedUtc = DateTimeOffset.UtcNow
        };

        State.SharedFiles.Add(importedFile);
        await _store.SaveAsync(State, cancellationToken);
        return Clone(importedFile);
    }

    /// <summary>
    /// First throws InvalidOperationException for an unknown id, while the delete and complete
    /// methods return silently instead.
    /// </summary>
    public async Task SaveNoteAsync(Guid noteId, string title, string content, CancellationToken cancellationToken = default)
    {
        var note = State.Notes.First(existing => existing.Id == noteId);

        // Notes that arrived without a storage name get one built from their creation time.
        if (string.IsNullOrWhiteSpace(note.StorageFileName))
        {
            note.StorageFileName = BuildNoteStorageFileName(note.CreatedUtc, GetConfiguredDeviceName());
        }

        // A blank title becomes "Untitled note"; content is stored exactly as given.
        note.Title = string.IsNullOrWhiteSpace(title) ? "Untitled note" : title.Trim();
        note.Content = content;
        // Merge compares this timestamp, so the edit wins over any remote copy updated earlier.
        note.UpdatedUtc = DateTimeOffset.UtcNow;

        await _store.SaveAsync(State, cancellationToken);
    }

    public async Task DeleteNoteAsync(Guid noteId, CancellationToken cancellationToken = default)
    {
        var note = State.Notes.FirstOrDefault(existing => existing.Id == noteId);
        if (note is null)
        {
            return;
        }

        // A soft delete: the note stays in State and snapshots, and GetActiveNotes hides it.
        note.DeletedUtc = DateTimeOffset.UtcNow;
        // Setting UpdatedUtc to the delete time makes the tombstone win in Merge over older remote
        // versions.
        note.UpdatedUtc = note.DeletedUtc.Value;
        await _store.SaveAsync(State, cancellationToken);
    }

    public async Task<StandupEntry> SaveStandupAsync(
        Guid? standupId,
        DateTimeOffset standupDate,
        string yesterdayText,
        string todayText,
        string blockersText,
        CancellationToken cancellationToken = default)
    {
        // A null id, or an id that matches no entry, both lead to a new entry being created.
        var standup = standupId is { } existingId
            ? State.Standups.FirstOrDefault(existing => existing.Id == existingId)
            : null;

        if (standup is null)
        {
            var createdUtc = DateTimeOffset.UtcNow;
            standup = new StandupEntry
            {
                StandupDate = standupDate.Date,
                CreatedUtc = createdUtc,
                UpdatedUtc = createdUtc
            };
            State.Standups.Add(standup);
        }

        // .Date drops the time of day. It is also set for existing entries so that editing can
        // move a standup to another date.
        standup.StandupDate = standupDate.Date;
        standup.YesterdayText = yesterdayText ?? string.Empty;
        standup.TodayText = todayText ?? string.Empty;
        standup.BlockersText = blockersText ?? string.Empty;
        standup.UpdatedUtc = DateTimeOffset.UtcNow;
        // Saving a deleted standup revives it.
        standup.DeletedUtc = null;

        await _store.SaveAsync(State, cancellationToken);
        return Clone(standup);
    }

    public async Task DeleteStandupAsync(Guid standupId, CancellationToken cancellationToken = default)
    {
        var standup = State.Standups.FirstOrDefault(existing => existing.Id == standupId);
        if (standup is null)
        {
            return;
        }

        standup.DeletedUtc = DateTimeOffset.UtcNow;
        standup.UpdatedUtc = standup.DeletedUtc.Value;
        await _store.SaveAsync(State, cancellationToken);
    }

    public async Task<DailyTodoItem> SaveDailyTodoAsync(
        Guid? todoId,
        string title,
        string details,
        DailyTodoRecurrence recurrence,
        CancellationToken cancellationToken = default)
    {
        // Uses the same upsert rule as SaveStandupAsync: a null or unknown id creates a new item,
        // and saving clears DeletedUtc.
        var todo = todoId is { } existingId
            ? State.DailyTodoItems.FirstOrDefault(existing => existing.Id == existingId)
            : null;

        if (todo is null)
        {
            var createdUtc = DateTimeOffset.UtcNow;
            todo = new DailyTodoItem
            {
                CreatedUtc = createdUtc,
                UpdatedUtc = createdUtc
            };
            State.DailyTodoItems.Add(todo);
        }

        todo.Title = string.IsNullOrWhiteSpace(title) ? "Untitled task" : title.Trim();
        todo.Details = details ?? string.Empty;
        todo.Recurrence = recurrence;
        todo.UpdatedUtc = DateTimeOffset.UtcNow;
        todo.DeletedUtc = null;

        // Recurring items never keep CompletedUtc, so switching a completed one-time item to
        // recurring reopens it; one-time items keep their existing completion.
        if (todo.Recurrence != DailyTodoRecurrence.OneTime)
        {
            todo.CompletedUtc = null;
        }

        await _store.SaveAsync(State, cancellationToken);
        return Clone(todo);
    }

    /// <summary>
    /// LastCompletedUtc is always stamped, but CompletedUtc only for one-time items, so a recurring
    /// item records its last completion and stays open.
    /// </summary>
    public async Task CompleteDailyTodoAsync(Guid todoId, CancellationToken cancellationToken = default)
    {
        var todo = State.DailyTodoItems.FirstOrDefault(existing => existing.Id == todoId);
        if (todo is null)
        {
            return;
        }

        var completionTime = DateTimeOffset.UtcNow;
        todo.LastCompletedUtc = completionTime;
        if (todo.Recurrence == DailyTodoRecurrence.OneTime)
        {
            todo.CompletedUtc = completionTime;
        }

        todo.UpdatedUtc = completionTime;
        await _store.SaveAsync(State, cancellationToken);
    }

    public async Task ReopenDailyTodoAsync(Guid todoId, CancellationToken cancellationToken = default)
    {
        var todo = State.DailyTodoItems.FirstOrDefault(existing => existing.Id == todoId);
        if (todo is null)
        {
            return;
        }

        // Only CompletedUtc is cleared; LastCompletedUtc keeps the earlier completion time.
        todo.CompletedUtc = null;
        todo.UpdatedUtc = DateTimeOffset.UtcNow;
        await _store.SaveAsync(State, cancellationToken);
    }

    public async Task DeleteDailyTodoAsync(Guid todoId, CancellationToken cancellationToken = default)
    {
        var todo = State.DailyTodoItems.FirstOrDefault(existing => existing.Id == todoId);
        if (todo is null)
        {
            return;
        }

        // Soft delete with a matching UpdatedUtc, following the same tombstone rule as notes and
        // standups.
        todo.DeletedUtc = DateTimeOffset.UtcNow;
        todo.UpdatedUtc = todo.DeletedUtc.Value;
        await _store.SaveAsync(State, cancellationToken);
    }

    public async Task RecordNearbyDeviceScanAsync(FoxHuntScanResult scanResult, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(scanResult);

        // A default ScannedUtc means the scan carried no time, so the current time is used
        // instead.
        var scanTime = scanResult.ScannedUtc == default
            ? DateTimeOffset.UtcNow
            : scanResult.ScannedUtc;

        // Clears every stored reading first, so only points found in this scan end up with a
        // current strength; GetWifiAccessPoints sorts on that.
        foreach (var accessPoint in State.WifiAccessPoints)
        {
            accessPoint.CurrentSignalStrengthPercent = null;
        }

        foreach (var target in scanResult.Targets)
        {
            var accessPointId = BuildNearbyDeviceId(target);
            // Targets with neither a hardware address nor a display name cannot be matched across
            // scans and are skipped.
            if (string.IsNullOrWhiteSpace(accessPointId))
            {
                continue;
            }

            // Matches ignoring case; ids are already upper-cased, so stored ids from other sources
            // still match.
            var existingAccessPoint = State.WifiAccessPoints
                .FirstOrDefault(existing => string.Equals(existing.AccessPointId, accessPointId, StringComparison.OrdinalIgnoreCase));

            if (existingAccessPoint is null)
            {
                // Ssid and Bssid are filled only for Wifi sources; other kinds keep them empty.
                existingAccessPoint = new WifiAccessPointObservation
                {
                    AccessPointId = accessPointId,
                    SourceKind = target.SourceKind,
                    DisplayName = target.DisplayName,
                    HardwareAddress = target.HardwareAddress,
                    Ssid = target.SourceKind == FoxHuntSourceKind.Wifi ? target.DisplayName : string.Empty,
                    Bssid = target.SourceKind == FoxHuntSourceKind.Wifi ? target.HardwareAddress : string.Empty,
                    FirstSeenUtc = scanTime,
                    LastSeenUtc = scanTime
                };

                State.WifiAccessPoints.Add(existingAccessPoint);
            }

            // New entries also run through this update path. Blank incoming values keep the stored
            // ones, so a later scan that omits a name does not erase it.
            existingAccessPoint.SourceKind = target.SourceKind;
            existingAccessPoint.DisplayName = string.IsNullOrWhiteSpace(target.DisplayName)
                ? existingAccessPoint.DisplayName
                : target.DisplayName;
            existingAccessPoint.HardwareAddress = string.IsNullOrWhiteSpace(target.HardwareAddress)
                ? existingAccessPoint.HardwareAddress
                : target.HardwareAddress;
            existingAccessPoint.Ssid = target.SourceKind == FoxHuntSourceKind.Wifi && !string.IsNullOrWhiteSpace(target.DisplayName)
                ? target.DisplayName
                : existingAccessPoint.Ssid;
            existingAccessPoint.Bssid = target.SourceKind == FoxHuntSourceKind.Wifi && !string.IsNullOrWhiteSpace(target.HardwareAddress)
                ? target.HardwareAddress
                : existingAccessPoint.Bssid;
            // For example, details "WPA2|Channel 6" give a channel of "6"; a missing channel keeps
            // the stored value.
            existingAccessPoint.Channel = target.SourceKind == FoxHuntSourceKind.Wifi && TryReadWifiDetail(target.Details, "Channel ", out var channel)
                ? channel
                : existingAccessPoint.Channel;
            // Takes the first part that is not a channel, so "WPA2|Channel 6" gives "WPA2".
            existingAccessPoint.Security = target.SourceKind == FoxHuntSourceKind.Wifi
                ? ReadWifiSecurity(target.Details, existingAccessPoint.Security)
                : existingAccessPoint.Security;
            existingAccessPoint.Details = string.IsNullOrWhiteSpace(target.Details)
                ? existingAccessPoint.Details
                : target.Details;
            // Set even when null, so a target seen without a reading shows as having none.
            existingAccessPoint.CurrentSignalStrengthPercent = target.CurrentSignalStrengthPercent;
            existingAccessPoint.LastSeenUtc = scanTime;

            // The peak only rises, so StrongestSignalSeenUtc keeps the time of the highest reading
            // so far.
            if (ShouldUpdateStrongestSignal(existingAccessPoint.StrongestSignalStrengthPercent, target.CurrentSignalStrengthPercent))
            {
                existingAccessPoint.StrongestSignalStrengthPercent = target.CurrentSignalStrengthPercent;
                existingAccessPoint.StrongestSignalSeenUtc = scanTime;
            }
        }

        await _store.SaveAsync(State, cancellationToken);
    }

    /// <summary>
    /// Returns a message instead of throwing when no provider is registered or the provider is not
    /// configured, and saves nothing in those cases. Exceptions thrown by the provider reach the
    /// caller; by then State may already hold merged but unsaved data.
    /// </summary>
    public async Task<string> SyncAsync(CancellationToken cancellationToken = default)
    {
        if (!_providers.TryGetValue(State.Sync.PreferredMethod, out var provider))
        {
            return "The selected sync provider is not registered.";
        }

        if (!provider.IsConfigured(State.Sync))
        {
            return "Sync settings were saved, but this provider still needs a destination.";
        }

        WorkspaceSnapshot? remoteSnapshot;
        try
        {
            // A null result means the remote side had nothing to merge.
            remoteSnapshot = await provider.PullAsync(State.Sync, cancellationToken);
        }
        catch (NotSupportedException)
        {
            throw;
        }

        if (remoteSnapshot is not null)
        {
            // Merging before the blob step lets files learned from the remote be downloaded in the
            // same run.
            Merge(remoteSnapshot);
        }

        await EnsureSharedFilesAvailableAsync(provider, cancellationToken);

        var syncTime = DateTimeOffset.UtcNow;
        // Refreshed after the merge so this device's own record in the pushed snapshot is current
        // and not replaced by an older remote copy.
        UpsertCurrentDevice(syncTime);

        // The snapshot holds clones, so the provider works on copies and not on State.
        var mergedSnapshot = CreateSnapshot(syncTime);
        await provider.PushAsync(mergedSnapshot, State.Sync, cancellationToken);
        await PushSharedFilesAsync(provider, cancellationToken);

        // InitializeAsync reuses this time as this device's LastSeenUtc on the next start.
        State.LastSyncedUtc = mergedSnapshot.GeneratedUtc;
        await _store.SaveAsync(State, cancellationToken);

        // The note count excludes deleted notes; shared files and devices are counted in full.
        return $"Synced {GetActiveNotes().Count} notes, {GetSharedFiles().Count} shared files, and {GetSyncedDevices().Count} devices via {provider.DisplayName}.";
    }

    private string GetSharedFilesRoot() =>
        Path.Combine(_store.DataRoot, "shared-files");

    /// <summary>
    /// Combines the root with the blob name, normalizes the result and accepts it only if it begins
    /// with root plus a separator. A name such as "../x" resolves beside the folder and is
    /// rejected. An empty or null name resolves to the root itself, which lacks the trailing
    /// separator, and is also rejected.
    /// </summary>
    private bool TryGetLocalSharedFilePath(SharedFileItem sharedFile, out string localPath)
    {
        var root = Path.GetFullPath(GetSharedFilesRoot());
        var rootWithSeparator = Path.EndsInDirectorySeparator(root) ? root : root + Path.DirectorySeparatorChar;
        var candidate = Path.GetFullPath(Path.Combine(root, sharedFile.BlobFileName ?? string.Empty));

        localPath = candidate.StartsWith(rootWithSeparator, StringComparison.Ordinal) ? candidate : string.Empty;
        return localPath.Length > 0;
    }

    /// <summary>
    /// Deleted records are included so that deletions reach other devices; access point
    /// observations are not part of the snapshot.
    /// </summary>
    private WorkspaceSnapshot CreateSnapshot(DateTimeOffset generatedUtc) => new()
    {
        DeviceId = State.DeviceId,
        GeneratedUtc = generatedUtc,
        Notes = State.Notes.Select(Clone).ToList(),
        SharedFiles = State.SharedFiles.Select(Clone).ToList(),
        SyncedDevices = State.SyncedDevices.Select(Clone).ToList(),
        Standups = State.Standups.Select(Clone).ToList(),
        DailyTodoItems = State.DailyTodoItems.Select(Clone).ToList()
    };

    /// <summary>
    /// Downloads only entries whose blob is missing locally; entries whose names resolve outside
    /// the folder are skipped.
    /// </summary>
    private async Task EnsureSharedFilesAvailableAsync(ISyncProvider provider, CancellationToken cancellationToken)
    {
        foreach (var sharedFile in State.SharedFiles)
        {
            if (!TryGetLocalSharedFilePath(sharedFile, out var localPath) || File.Exists(localPath))
            {
                continue;
            }

            await provider.PullSharedFileAsync(sharedFile, localPath, State.Sync, cancellationToken);
        }
    }

    /// <summary>
    /// Offers every local blob that exists to the provider on each sync, skipping names that
    /// resolve outside the folder.
    /// </summary>
    private async Task PushSharedFilesAsync(ISyncProvider provider, CancellationToken cancellationToken)
    {
        foreach (var sharedFile in State.SharedFiles)
        {
            if (!TryGetLocalSharedFilePath(sharedFile, out var localPath) || !File.Exists(localPath))
            {
                continue;
            }

            await provider.PushSharedFileAsync(sharedFile, localPath, State.Sync, cancellationToken);
        }
    }

    /// <summary>
    /// Matches by Id, or by DeviceId for devices. Unknown remote records are added as clones. For
    /// known records the remote wins only when it is strictly newer: a remote copy at 10:05
    /// replaces a local one at 10:00, while equal times keep the local copy.
    /// </summary>
    private void Merge(WorkspaceSnapshot remoteSnapshot)
    {
        foreach (var remoteNote in remoteSnapshot.Notes)
        {
            var localNote = State.Notes.FirstOrDefault(existing => existing.Id == remoteNote.Id);
            if (localNote is null)
            {
                var mergedNote = Clone(remoteNote);
                // A remote note without a storage name gets one built from its creation time and
                // this device's name.
                if (string.IsNullOrWhiteSpace(mergedNote.StorageFileName))
                {
                    mergedNote.StorageFileName = BuildNoteStorageFileName(mergedNote.CreatedUtc, GetConfiguredDeviceName());
                }

                State.Notes.Add(mergedNote);
                continue;
            }

            if (remoteNote.UpdatedUtc <= localNote.UpdatedUtc)
            {
                continue;
            }

            localNote.Title = remoteNote.Title;
            localNote.Content = remoteNote.Content;
            // A blank remote storage name does not erase the local one.
            if (!string.IsNullOrWhiteSpace(remoteNote.StorageFileName))
            {
                localNote.StorageFileName = remoteNote.StorageFileName;
            }

            localNote.UpdatedUtc = remoteNote.UpdatedUtc;
            // Copying DeletedUtc applies remote deletions and also clears a local deletion when
            // the remote copy is newer and not deleted.
            localNote.DeletedUtc = remoteNote.DeletedUtc;
        }

        foreach (var remoteStandup in remoteSnapshot.Standups)
        {
            var localStandup = State.Standups.FirstOrDefault(existing => existing.Id == remoteStandup.Id);
            if (localStandup is null)
            {
                State.Standups.Add(Clone(remoteStandup));
                continue;
            }

            if (remoteStandup.UpdatedUtc <= localStandup.UpdatedUtc)
            {
                continue;
            }

            localStandup.StandupDate = remoteStandup.StandupDate;
            localStandup.YesterdayText = remoteStandup.YesterdayText;
            localStandup.TodayText = remoteStandup.TodayText;
            localStandup.BlockersText = remoteStandup.BlockersText;
            localStandup.UpdatedUtc = remoteStandup.UpdatedUtc;
            localStandup.DeletedUtc = remoteStandup.DeletedUtc;
        }

        foreach (var remoteTodo in remoteSnapshot.DailyTodoItems)
        {
            var localTodo = State.DailyTodoItems.FirstOrDefault(existing => existing.Id == remoteTodo.Id);
            if (localTodo is null)
            {
                State.DailyTodoItems.Add(Clone(remoteTodo));
                continue;
            }

            if (remoteTodo.UpdatedUtc <= localTodo.UpdatedUtc)
            {
                continue;
            }

            localTodo.Title = remoteTodo.Title;
            localTodo.Details = remoteTodo.Details;
            localTodo.Recurrence = remoteTodo.Recurrence;
            localTodo.UpdatedUtc = remoteTodo.UpdatedUtc;
            localTodo.LastCompletedUtc = remoteTodo.LastCompletedUtc;
            localTodo.CompletedUtc = remoteTodo.CompletedUtc;
            localTodo.DeletedUtc = remoteTodo.DeletedUtc;
        }

        // Only metadata is merged here. If BlobFileName changes to a name not present locally,
        // EnsureSharedFilesAvailableAsync fetches the blob afterwards.
        foreach (var remoteSharedFile in remoteSnapshot.SharedFiles)
        {
            var localSharedFile = State.SharedFiles.FirstOrDefault(existing => existing.Id == remoteSharedFile.Id);
            if (localSharedFile is null)
            {
                State.SharedFiles.Add(Clone(remoteSharedFile));
                continue;
            }

            if (remoteSharedFile.UpdatedUtc <= localSharedFile.UpdatedUtc)
            {
                continue;
            }

            localSharedFile.FileName = remoteSharedFile.FileName;
            localSharedFile.BlobFileName = remoteSharedFile.BlobFileName;
            localSharedFile.ContentHash = remoteSharedFile.ContentHash;
            localSharedFile.SizeBytes = remoteSharedFile.SizeBytes;
            localSharedFile.UpdatedUtc = remoteSharedFile.UpdatedUtc;
        }

        foreach (var remoteDevice in remoteSnapshot.SyncedDevices)
        {
            var localDevice = State.SyncedDevices.FirstOrDefault(existing => existing.DeviceId == remoteDevice.DeviceId);
            if (localDevice is null)
            {
                State.SyncedDevices.Add(Clone(remoteDevice));
                continue;
            }

            // Keeps the earlier first-seen time whether or not the remote record is newer.
            localDevice.FirstSeenUtc = localDevice.FirstSeenUtc <= remoteDevice.FirstSeenUtc
                ? localDevice.FirstSeenUtc
                : remoteDevice.FirstSeenUtc;

            if (remoteDevice.LastSeenUtc <= localDevice.LastSeenUtc)
            {
                continue;
            }

            localDevice.DeviceName = remoteDevice.DeviceName;
            localDevice.Platform = remoteDevice.Platform;
            localDevice.LastSeenUtc = remoteDevice.LastSeenUtc;
            localDevice.IpAddress = remoteDevice.IpAddress;
            localDevice.UserAccount = remoteDevice.UserAccount;
            localDevice.LastKnownCoordinates = remoteDevice.LastKnownCoordinates;
            localDevice.DriveUsedBytes = remoteDevice.DriveUsedBytes;
            localDevice.DriveFreeBytes = remoteDevice.DriveFreeBytes;
            localDevice.RamInUseBytes = remoteDevice.RamInUseBytes;
            localDevice.RamAvailableBytes = remoteDevice.RamAvailableBytes;
        }
    }

    /// <summary>
    /// Collects fresh details for this device. A new record is added as collected; an existing
    /// record has its fields overwritten and keeps its FirstSeenUtc.
    /// </summary>
    private void UpsertCurrentDevice(DateTimeOffset seenUtc)
    {
        var currentDevice = DeviceSnapshotCollector.Collect(
            State.DeviceId,
            GetConfiguredDeviceName(),
            _store.DataRoot,
            seenUtc);
        var existing = State.SyncedDevices.FirstOrDefault(device => device.DeviceId == State.DeviceId);

        if (existing is null)
        {
            State.SyncedDevices.Add(currentDevice);
            return;
        }

        currentDevice.FirstSeenUtc = existing.FirstSeenUtc;
        existing.DeviceName = currentDevice.DeviceName;
        existing.Platform = currentDevice.Platform;
        existing.LastSeenUtc = currentDevice.LastSeenUtc;
        existing.IpAddress = currentDevice.IpAddress;
        existing.UserAccount = currentDevice.UserAccount;
        existing.LastKnownCoordinates = currentDevice.LastKnownCoordinates;
        existing.DriveUsedBytes = currentDevice.DriveUsedBytes;
        existing.DriveFreeBytes = currentDevice.DriveFreeBytes;
        existing.RamInUseBytes = currentDevice.RamInUseBytes;
        existing.RamAvailableBytes = currentDevice.RamAvailableBytes;
    }

    /// <summary>
    /// Returns the SHA-256 of the file as 64 upper-case hex characters.
    /// </summary>
    private static async Task<string> ComputeHashAsync(string path, CancellationToken cancellationToken)
    {
        await using var stream = File.OpenRead(path);
        var hash = await SHA256.HashDataAsync(stream, cancellationToken);
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Copies are made field by field, so a property added to a model must also be added to its
    /// Clone, or it is dropped from snapshots and returned values.
    /// </summary>
    private static Note Clone(Note note) => new()
    {
        Id = note.Id,
        StorageFileName = note.StorageFileName,
        Title = note.Title,
        Content = note.Content,
        CreatedUtc = note.CreatedUtc,
        UpdatedUtc = note.UpdatedUtc,
        DeletedUtc = note.DeletedUtc
    };

    private static SharedFileItem Clone(SharedFileItem sharedFile) => new()
    {
        Id = sharedFile.Id,
        FileName = sharedFile.FileName,
        BlobFileName = sharedFile.BlobFileName,
        ContentHash = sharedFile.ContentHash,
        SizeBytes = sharedFile.SizeBytes,
        CreatedUtc = sharedFile.CreatedUtc,
        UpdatedUtc = sharedFile.UpdatedUtc
    };

    private static SyncedDevice Clone(SyncedDevice device) => new()
    {
        DeviceId = device.DeviceId,
        DeviceName = device.DeviceName,
        Platform = device.Platform,
        FirstSeenUtc = device.FirstSeenUtc,
        LastSeenUtc = device.LastSeenUtc,
        IpAddress = device.IpAddress,
        UserAccount = device.UserAccount,
        LastKnownCoordinates = device.LastKnownCoordinates,
        DriveUsedBytes = device.DriveUsedBytes,
        DriveFreeBytes = device.DriveFreeBytes,
        RamInUseBytes = device.RamInUseBytes,
        RamAvailableBytes = device.RamAvailableBytes
    };

    private static StandupEntry Clone(StandupEntry standup) => new()
    {
        Id = standup.Id,
        StandupDate = standup.StandupDate,
        YesterdayText = standup.YesterdayText,
        TodayText = standup.TodayText,
        BlockersText = standup.BlockersText,
        CreatedUtc = standup.CreatedUtc,
        UpdatedUtc = standup.UpdatedUtc,
        DeletedUtc = standup.DeletedUtc
    };

    private static DailyTodoItem Clone(DailyTodoItem todo) => new()
    {
        Id = todo.Id,
        Title = todo.Title,
        Details = todo.Details,
        Recurrence = todo.Recurrence,
        CreatedUtc = todo.CreatedUtc,
        UpdatedUtc = todo.UpdatedUtc,
        LastCompletedUtc = todo.LastCompletedUtc,
        CompletedUtc = todo.CompletedUtc,
        DeletedUtc = todo.DeletedUtc
    };

    /// <summary>
    /// A hardware address is preferred over a display name, so a renamed target keeps its id. For
    /// example, Wifi with "ab:cd" gives "Wifi::AB:CD"; a target with neither value gives an empty
    /// id.
    /// </summary>
    private static string BuildNearbyDeviceId(FoxHuntTargetCandidate target)
    {
        if (!string.IsNullOrWhiteSpace(target.HardwareAddress))
        {
            return $"{target.SourceKind}::{target.HardwareAddress.Trim().ToUpperInvariant()}";
        }

        return string.IsNullOrWhiteSpace(target.DisplayName)
            ? string.Empty
            : $"{target.SourceKind}::{target.DisplayName.Trim().ToUpperInvariant()}";
    }

    /// <summary>
    /// Splits on '|' with trimming and looks only at the first part that starts with the prefix. If
    /// that part is empty after the prefix, the method returns false without checking later parts.
    /// </summary>
    private static bool TryReadWifiDetail(string? details, string prefix, out string value)
    {
        value = string.Empty;
        if (string.IsNullOrWhiteSpace(details))
        {
            return false;
        }

        foreach (var part in details.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (!part.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            value = part[prefix.Length..].Trim();
            return !string.IsNullOrWhiteSpace(value);
        }

        return false;
    }

    /// <summary>
    /// Returns the first part that is not a channel part. Blank details, or details made only of
    /// channel parts, keep the existing value.
    /// </summary>
    private static string? ReadWifiSecurity(string? details, string? existingValue)
    {
        if (string.IsNullOrWhiteSpace(details))
        {
            return existingValue;
        }

        foreach (var part in details.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (part.StartsWith("Channel ", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            return part.Trim();
        }

        return existingValue;
    }

    /// <summary>
    /// A missing candidate never replaces the peak, any reading replaces a missing peak, and an
    /// equal reading does not count as stronger.
    /// </summary>
    private static bool ShouldUpdateStrongestSignal(int? existingSignalStrengthPercent, int? candidateSignalStrengthPercent)
    {
        if (candidateSignalStrengthPercent is null)
        {
            return false;
        }

        return existingSignalStrengthPercent is null
            || candidateSignalStrengthPercent.Value > existingSignalStrengthPercent.Value;
    }

    /// <summary>
    /// Uses the same fallback as SaveSyncSettingsAsync, so a blank stored name still yields a
    /// usable name.
    /// </summary>
    private string GetConfiguredDeviceName() =>
        string.IsNullOrWhiteSpace(State.Sync.DeviceName)
            ? DeviceSnapshotCollector.GetSystemDeviceName()
            : State.Sync.DeviceName.Trim();

    private void EnsureNoteStorageFileNames()
    {
        // Only notes with a blank name are renamed; each call sees names assigned earlier in the
        // loop, so counters do not collide.
        foreach (var note in State.Notes.Where(existing => string.IsNullOrWhiteSpace(existing.StorageFileName)))
        {
            note.StorageFileName = BuildNoteStorageFileName(note.CreatedUtc, GetConfiguredDeviceName());
        }
    }

    /// <summary>
    /// Builds the prefix from local time, so the name depends on the machine's time zone. The
    /// counter is one more than the highest numeric suffix among all notes with that prefix,
    /// deleted ones included. For example, "P-1.txt" and "P-3.txt" give "P-4.txt"; with no match,
    /// DefaultIfEmpty gives 0 and the result ends in "-1.txt". A non-numeric suffix counts as 0.
    /// </summary>
    private string BuildNoteStorageFileName(DateTimeOffset timestamp, string deviceName)
    {
        var localTimestamp = timestamp.ToLocalTime();
        var safeDeviceName = SanitizeFileNamePart(deviceName);
        var prefix = $"{localTimestamp:yyyy-MM-dd-HH-mm-ss}-{safeDeviceName}";

        var nextCounter = State.Notes
            .Select(note => Path.GetFileNameWithoutExtension(note.StorageFileName))
            .Where(existing => !string.IsNullOrWhiteSpace(existing) && existing.StartsWith(prefix + "-", StringComparison.OrdinalIgnoreCase))
            .Select(existing => existing[(prefix.Length + 1)..])
            .Select(counterText => int.TryParse(counterText, out var counter) ? counter : 0)
            .DefaultIfEmpty()
            .Max() + 1;

        return $"{prefix}-{nextCounter}.txt";
    }

    /// <summary>
    /// Lower-cases the value and keeps letters, digits, '-' and '_'. Each run of other characters
    /// becomes a single '-', and outer dashes are trimmed. For example, "My Laptop (2)" becomes
    /// "my-laptop-2". Dashes already in the input are kept as they are, so "a - b" becomes "a---b".
    /// </summary>
    private static string SanitizeFileNamePart(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "unknown-device";
        }

        var invalidChars = Path.GetInvalidFileNameChars();
        var builder = new StringBuilder(value.Length);
        var lastWasSeparator = false;

        foreach (var character in value.Trim().ToLowerInvariant())
        {
            if ((char.IsLetterOrDigit(character) || character is '-' or '_') && Array.IndexOf(invalidChars, character) < 0)
            {
                builder.Append(character);
                lastWasSeparator = false;
                continue;
            }

            if (!lastWasSeparator)
            {
                builder.Append('-');
                lastWasSeparator = true;
            }
        }

        var sanitized = builder.ToString().Trim('-');
        // Input made only of dropped characters, such as "()", ends up empty and falls back to
        // "unknown-device".
        return string.IsNullOrWhiteSpace(sanitized) ? "unknown-device" : sanitized;
    }
}
