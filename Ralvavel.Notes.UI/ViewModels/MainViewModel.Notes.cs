/*
 * Syncs the note workspace and reports the result. SyncCoreAsync first saves unsaved edits to the
 * selected note, then runs the workspace sync through Task.Run, then refreshes the view and status
 * on the UI thread. A semaphore allows only one sync at a time. GetAutoSyncDescription adds the
 * interval to messages from automatic runs.
 */
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.UI.ViewModels;

public sealed partial class MainViewModel
{
    private async Task SyncCoreAsync(bool isAutomatic, CancellationToken cancellationToken = default)
    {
        // Wait(0) does not block. If a sync is already running, this call returns at once and the
        // status is left unchanged.
        if (!_syncSemaphore.Wait(0))
        {
            return;
        }

        try
        {
            var statusMessage = string.Empty;
            if (HasUnsavedSelectedNoteChanges())
            {
                // Saving first means the sync sends the editor's current title and content, not
                // the last stored version.
                await SaveDraftAsync(cancellationToken);
            }

            try
            {
                statusMessage = await Task.Run(() => _workspace.SyncAsync(cancellationToken), cancellationToken);
                if (_workspace.State.Sync.PreferredMethod == SyncMethod.LocalFolder &&
                    !string.IsNullOrWhiteSpace(_workspace.State.Sync.LocalFolderPath))
                {
                    var syncRoot = _workspace.State.Sync.LocalFolderPath!;
                    statusMessage +=
                        $" Visible sync exports are under {Path.Combine(syncRoot, "notes")}, {Path.Combine(syncRoot, "daily")}, {Path.Combine(syncRoot, "devices")}, and {Path.Combine(syncRoot, "shared-files")}.";
                }
            }
            catch (NotSupportedException exception)
            {
                // Known failures become the status text. Other exceptions, including cancellation,
                // leave through the finally block that releases the semaphore.
                statusMessage = exception.Message;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException)
            {
                statusMessage = exception.Message;
            }

            // The refresh keeps the same note selected by Id, and automatic runs add the interval
            // suffix to the message.
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                RefreshFromWorkspace(SelectedNote?.Id);
                Status = isAutomatic ? GetAutoSyncDescription(statusMessage + " Auto-sync checked in the background.") : statusMessage;
            });
        }
        finally
        {
            _syncSemaphore.Release();
        }
    }

    /// <summary>
    /// Compares the editor fields with the stored note by string value. With no selection, it
    /// reports no changes.
    /// </summary>
    private bool HasUnsavedSelectedNoteChanges()
        => SelectedNote is not null &&
           (SelectedNote.Title != SelectedTitle || SelectedNote.Content != SelectedContent);

    private async Task SaveDraftAsync(CancellationToken cancellationToken = default)
    {
        if (SelectedNote is null)
        {
            return;
        }

        await _workspace.SaveNoteAsync(SelectedNote.Id, SelectedTitle, SelectedContent, cancellationToken);
    }

    private string GetAutoSyncDescription(string leadingText)
    {
        // A negative interval is treated as 0, and 0 adds no interval text. For example, -5 gives
        // no suffix and 15 gives "Auto-sync every 15 minute(s)." With AutoUpdateEnabled off it counts as 0.
        var interval = _workspace.State.Sync.AutoUpdateEnabled ? Math.Max(0, _workspace.State.Sync.AutoSyncIntervalMinutes) : 0;
        return interval == 0
            ? leadingText
            : $"{leadingText} Auto-sync every {interval} minute(s).";
    }
}
