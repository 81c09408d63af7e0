/*
 * Contract for one sync transport: it reports its SyncMethod, checks whether the settings are
 * enough to use it, and pulls or pushes the workspace snapshot.
 */
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.Sync;

public interface ISyncProvider
{
    SyncMethod Method { get; }
    string DisplayName { get; }
    bool IsConfigured(SyncSettings settings);
    Task<WorkspaceSnapshot?> PullAsync(SyncSettings settings, CancellationToken cancellationToken = default);
    Task PushAsync(WorkspaceSnapshot snapshot, SyncSettings settings, CancellationToken cancellationToken = default);
    /// <summary>
    /// Shared-file contents move apart from the snapshot, each copied to or from a local path.
    /// </summary>
    Task PullSharedFileAsync(SharedFileItem sharedFile, string destinationPath, SyncSettings settings, CancellationToken cancellationToken = default);
    Task PushSharedFileAsync(SharedFileItem sharedFile, string sourcePath, SyncSettings settings, CancellationToken cancellationToken = default);
}
