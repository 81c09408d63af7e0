using System.Text.Json;
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.Core.Storage;

namespace Ralvavel.Notes.Core.Sync;

/// <summary>
/// Syncs through a folder every device can reach (a mounted drive or a synced folder), laid out as
/// SyncLayout defines.
/// </summary>
public sealed class LocalFolderSyncProvider : ISyncProvider
{
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true
    };

    public SyncMethod Method => SyncMethod.LocalFolder;

    public string DisplayName => "Local folder";

    public bool IsConfigured(SyncSettings settings) => !string.IsNullOrWhiteSpace(settings.LocalFolderPath);

    public async Task<WorkspaceSnapshot?> PullAsync(SyncSettings settings, CancellationToken cancellationToken = default)
    {
        var snapshotPath = SyncLayout.GetNotesSnapshotPath(GetSyncRoot(settings));
        if (!File.Exists(snapshotPath))
        {
            return null;
        }

        await using var stream = File.OpenRead(snapshotPath);
        return await JsonSerializer.DeserializeAsync<WorkspaceSnapshot>(stream, SerializerOptions, cancellationToken);
    }

    public async Task PushAsync(WorkspaceSnapshot snapshot, SyncSettings settings, CancellationToken cancellationToken = default)
    {
        var syncRoot = GetSyncRoot(settings);
        var snapshotPath = SyncLayout.GetNotesSnapshotPath(syncRoot);
        Directory.CreateDirectory(Path.GetDirectoryName(snapshotPath)!);
        await WriteExportAsync(snapshotPath, snapshot, cancellationToken);

        // Visible exports beside the snapshot, kept as LocalNoteStore keeps its own note files (a deleted
        // note leaves no file); pull reads the snapshot only.
        var noteExportsDirectory = Directory.CreateDirectory(SyncLayout.GetNoteExportsDirectory(syncRoot)).FullName;
        await LocalNoteStore.SaveNoteFilesAsync(snapshot.Notes, noteExportsDirectory, cancellationToken);

        Directory.CreateDirectory(SyncLayout.GetDailyDirectory(syncRoot));
        Directory.CreateDirectory(SyncLayout.GetDevicesDirectory(syncRoot));
        await WriteExportAsync(SyncLayout.GetStandupsExportPath(syncRoot), snapshot.Standups, cancellationToken);
        await WriteExportAsync(SyncLayout.GetTodosExportPath(syncRoot), snapshot.DailyTodoItems, cancellationToken);
        await WriteExportAsync(SyncLayout.GetDevicesExportPath(syncRoot), snapshot.SyncedDevices, cancellationToken);
    }

    private static async Task WriteExportAsync<T>(string path, T value, CancellationToken cancellationToken)
    {
        await using var stream = File.Create(path);
        await JsonSerializer.SerializeAsync(stream, value, SerializerOptions, cancellationToken);
    }

    public async Task PullSharedFileAsync(SharedFileItem sharedFile, string destinationPath, SyncSettings settings, CancellationToken cancellationToken = default)
    {
        var blobPath = GetBlobPath(sharedFile, settings);
        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
        await using var input = File.OpenRead(blobPath);
        await using var output = File.Create(destinationPath);
        await input.CopyToAsync(output, cancellationToken);
    }

    public async Task PushSharedFileAsync(SharedFileItem sharedFile, string sourcePath, SyncSettings settings, CancellationToken cancellationToken = default)
    {
        var blobPath = GetBlobPath(sharedFile, settings);
        Directory.CreateDirectory(Path.GetDirectoryName(blobPath)!);
        await using var input = File.OpenRead(sourcePath);
        await using var output = File.Create(blobPath);
        await input.CopyToAsync(output, cancellationToken);
    }

    private static string GetSyncRoot(SyncSettings settings) => settings.LocalFolderPath.Trim();

    private static string GetBlobPath(SharedFileItem sharedFile, SyncSettings settings)
    {
        var blobFileName = sharedFile.BlobFileName;
        if (string.IsNullOrWhiteSpace(blobFileName) || Path.IsPathRooted(blobFileName) || blobFileName.Split('/', '\\').Contains(".."))
        {
            throw new InvalidOperationException($"The shared file '{sharedFile.FileName}' has an unsafe blob name.");
        }

        return SyncLayout.GetSharedFilePath(GetSyncRoot(settings), blobFileName);
    }
}
