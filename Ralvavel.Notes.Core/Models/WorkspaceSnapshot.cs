/*
 * Portable copy of the workspace exchanged through ISyncProvider pull and push; unlike
 * WorkspaceState it has no sync settings, Wi-Fi observations or to-do display flags.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class WorkspaceSnapshot
{
    public string DeviceId { get; set; } = string.Empty;
    public DateTimeOffset GeneratedUtc { get; set; } = DateTimeOffset.UtcNow;
    public List<Note> Notes { get; set; } = [];
    public List<SharedFileItem> SharedFiles { get; set; } = [];
    public List<SyncedDevice> SyncedDevices { get; set; } = [];
    public List<StandupEntry> Standups { get; set; } = [];
    public List<DailyTodoItem> DailyTodoItems { get; set; } = [];
}
