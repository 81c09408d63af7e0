namespace Ralvavel.Notes.Core.Sync;

public static class SyncLayout
{
    public static string GetNotesDirectory(string syncRoot) => Path.Combine(syncRoot, "notes");

    public static string GetNotesSnapshotPath(string syncRoot) => Path.Combine(GetNotesDirectory(syncRoot), "ralvavel-notes-sync.json");

    public static string GetNoteExportsDirectory(string syncRoot) => Path.Combine(GetNotesDirectory(syncRoot), "files");

    public static string GetDailyDirectory(string syncRoot) => Path.Combine(syncRoot, "daily");

    public static string GetStandupsExportPath(string syncRoot) => Path.Combine(GetDailyDirectory(syncRoot), "standups.json");

    public static string GetTodosExportPath(string syncRoot) => Path.Combine(GetDailyDirectory(syncRoot), "todos.json");

    public static string GetDevicesDirectory(string syncRoot) => Path.Combine(syncRoot, "devices");

    public static string GetDevicesExportPath(string syncRoot) => Path.Combine(GetDevicesDirectory(syncRoot), "synced-devices.json");

    public static string GetSharedFilesDirectory(string syncRoot) => Path.Combine(syncRoot, "shared-files");

    /// <summary>
    /// The blob file name is combined as given; under Path.Combine, a rooted name replaces the
    /// shared-files prefix.
    /// </summary>
    public static string GetSharedFilePath(string syncRoot, string blobFileName) => Path.Combine(GetSharedFilesDirectory(syncRoot), blobFileName);

    /// <summary>
    /// The platform string becomes a folder directly under the sync root, beside notes, daily and
    /// the other folders.
    /// </summary>
    public static string GetPlatformDirectory(string syncRoot, string platform) => Path.Combine(syncRoot, platform);

    public static string GetReleaseManifestPath(string syncRoot, string platform)
        => Path.Combine(GetPlatformDirectory(syncRoot, platform), "release.json");
}
