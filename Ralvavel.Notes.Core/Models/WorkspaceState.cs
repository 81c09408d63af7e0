/*
 * Full local workspace: notes, shared files, devices, stand-ups, to-dos, Wi-Fi observations, sync
 * settings and to-do display filters.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class WorkspaceState
{
    /// <summary>
    /// A new state gets a random GUID as its device ID, written as 32 hex digits with no hyphens.
    /// </summary>
    public string DeviceId { get; set; } = Guid.NewGuid().ToString("N");
    public DateTimeOffset? LastSyncedUtc { get; set; }
    public SyncSettings Sync { get; set; } = new();
    public List<Note> Notes { get; set; } = [];
    public List<SharedFileItem> SharedFiles { get; set; } = [];
    public List<SyncedDevice> SyncedDevices { get; set; } = [];
    public List<WifiAccessPointObservation> WifiAccessPoints { get; set; } = [];
    public List<StandupEntry> Standups { get; set; } = [];
    public List<DailyTodoItem> DailyTodoItems { get; set; } = [];
    /// <summary>
    /// Both to-do filters default to true, so completed and uncompleted items both show at first.
    /// </summary>
    public bool ShowCompletedTodoItems { get; set; } = true;
    public bool ShowUncompletedTodoItems { get; set; } = true;
}
