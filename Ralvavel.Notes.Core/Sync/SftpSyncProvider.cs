/*
 * Registers SFTP as a sync method under the display name SFTP and reports whether the settings
 * hold enough to use it.
 */
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.Sync;

public sealed class SftpSyncProvider : ISyncProvider
{
    public SyncMethod Method => SyncMethod.Sftp;

    public string DisplayName => "SFTP";

    /// <summary>
    /// Only the host and remote path are checked; both must be non-blank for the provider to count
    /// as configured.
    /// </summary>
    public bool IsConfigured(SyncSettings settings)
        => !string.IsNullOrWhiteSpace(settings.SftpHost) && !string.IsNullOrWhiteSpace(settings.SftpRemotePath);

    public Task<WorkspaceSnapshot?> PullAsync(SyncSettings settings, CancellationToken cancellationToken = default)
        => throw new NotSupportedException("SFTP sync is scaffolded but not implemented yet.");

    public Task PushAsync(WorkspaceSnapshot snapshot, SyncSettings settings, CancellationToken cancellationToken = default)
        => throw new NotSupportedException("SFTP sync is scaffolded but not implemented yet.");

    public Task PullSharedFileAsync(SharedFileItem sharedFile, string destinationPath, SyncSettings settings, CancellationToken cancellationToken = default)
        => throw new NotSupportedException("SFTP shared-file sync is scaffolded but not implemented yet.");

    public Task PushSharedFileAsync(SharedFileItem sharedFile, string sourcePath, SyncSettings settings, CancellationToken cancellationToken = default)
        => throw new NotSupportedException("SFTP shared-file sync is scaffolded but not implemented yet.");
}
