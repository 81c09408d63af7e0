/*
 * Checks that two notes workspaces, each with its own data root under a per-test temporary folder,
 * exchange data through one shared local sync folder. Device A creates a standup, a daily to-do
 * and an imported binary file, then syncs, and device B syncs and must see all three, with the
 * file's bytes under B's own data root. A note from B then travels back the other way. Dispose
 * removes the whole temporary tree.
 */
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.Core.Services;
using Xunit;

namespace RalvavelNotes.Tests.Core;

public sealed class WorkspaceTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh, unique root.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "rn-core-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_root))
        {
            Directory.Delete(_root, recursive: true);
        }
    }

    private static async Task<NotesWorkspace> OpenAsync(string dataRoot)
    {
        // InitializeAsync has to finish before the workspace is used.
        var workspace = NotesWorkspace.CreateDefault(dataRoot);
        await workspace.InitializeAsync();
        return workspace;
    }

    [Fact]
    public async Task TwoWorkspacesSyncThroughLocalFolderBothWays()
    {
        var folder = Path.Combine(_root, "sync");
        var a = await OpenAsync(Path.Combine(_root, "a"));
        var b = await OpenAsync(Path.Combine(_root, "b"));
        await a.SaveSyncSettingsAsync(SyncMethod.LocalFolder, "device-a", folder, "", false, 0);
        await b.SaveSyncSettingsAsync(SyncMethod.LocalFolder, "device-b", folder, "", false, 0);

        var standup = await a.SaveStandupAsync(null, DateTimeOffset.Now, "wrote code", "test sync", "none");
        var todo = await a.SaveDailyTodoAsync(null, "Water plants", "balcony", DailyTodoRecurrence.Daily);
        var source = Path.Combine(_root, "report.bin");
        // The bytes include 0 and 250, which a text or encoding round trip would not keep intact.
        byte[] bytes = [1, 2, 3, 250, 0, 42];
        File.WriteAllBytes(source, bytes);
        var shared = await a.ImportSharedFileAsync(source);

        // Order matters: A syncs first to publish, then B syncs to receive.
        Assert.StartsWith("Synced", await a.SyncAsync());
        Assert.StartsWith("Synced", await b.SyncAsync());

        Assert.Contains(b.GetActiveStandups(), s => s.Id == standup.Id && s.TodayText == "test sync" && s.BlockersText == "none");
        Assert.Contains(b.GetActiveDailyTodoItems(), t => t.Id == todo.Id && t.Title == "Water plants" && t.Recurrence == DailyTodoRecurrence.Daily);
        var sharedOnB = Assert.Single(b.GetSharedFiles(), f => f.Id == shared.Id);
        Assert.Equal("report.bin", sharedOnB.FileName);
        var pathOnB = b.GetLocalSharedFilePath(sharedOnB);
        Assert.StartsWith(Path.Combine(_root, "b", "shared-files"), pathOnB);
        Assert.Equal(bytes, File.ReadAllBytes(pathOnB));

        var reply = await b.CreateNoteAsync();
        await b.SaveNoteAsync(reply.Id, "From B", "hello A");
        // B publishes its note before A syncs to pick it up.
        await b.SyncAsync();
        await a.SyncAsync();

        Assert.Contains(a.GetActiveNotes(), n => n.Id == reply.Id && n.Title == "From B" && n.Content == "hello A");
    }
}
