/*
 * Drives sync between two program instances that share one temp root, first through a local folder
 * and then through the SyncSite HTTP service started as a child process. Further tests check a
 * wrong API key, reloading saved notes and settings, and importing a shared file. Each instance is
 * a MainViewModel from App.CreateMainViewModelAsync with its own data directory under _root, shown
 * in a MainView window so that its bindings are live. SyncToAsync saves the method, target and key
 * before each sync. xUnit creates a new class instance for each test, so Dispose kills that test's
 * site process and deletes its root.
 */
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;
using Xunit;

namespace RalvavelNotes.Tests.UI;

public sealed class SyncTests : UiTest, IDisposable
{
    /// <summary>
    /// The Guid suffix gives every test instance its own root, so runs never see each other's notes
    /// or sync folders.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "rn-sync-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Only StartSiteAsync sets this; tests without a site leave it null, hence the
    /// null-conditional calls in Dispose.
    /// </summary>
    private Process? _site;

    public void Dispose()
    {
        // Killing the entire tree also ends whatever the dotnet host started, so nothing keeps
        // listening on the port.
        _site?.Kill(entireProcessTree: true);
        _site?.Dispose();
        if (Directory.Exists(_root))
        {
            Directory.Delete(_root, recursive: true);
        }
    }

    private async Task<MainViewModel> OpenAsync(string name)
    {
        // The name picks a folder under _root, and opening the same name again reopens the same
        // data, which the reload test relies on.
        var vm = await Ralvavel.Notes.UI.App.CreateMainViewModelAsync(Path.Combine(_root, name));
        new Window { Content = new MainView { DataContext = vm } }.Show();
        return vm;
    }

    private static async Task SyncToAsync(MainViewModel vm, SyncMethod method, string target, string apiKey = "")
    {
        vm.SelectedSyncMethod = method;
        vm.SyncTarget = target;
        vm.SyncApiKey = apiKey;
        await vm.SaveSettingsAsync();
        await vm.SyncAsync();
    }

    // Starts the stubs/SyncSite build that sits beside this test build (same configuration) on a free port.
    private async Task<string> StartSiteAsync(string keys)
    {
        var url = $"http://127.0.0.1:{FreePort()}";

        // Trimming the trailing separator makes the path end at the target-framework folder, so
        // its parent's name is the build configuration, e.g. bin/Debug/net10.0 gives Debug.
        var testBin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var configuration = testBin.Parent!.Name;
        var repo = testBin;
        // Walks up to the folder holding the solution file; if no ancestor has it, Parent becomes
        // null and the loop throws.
        while (!File.Exists(Path.Combine(repo.FullName, "RalvavelNotes.sln")))
        {
            repo = repo.Parent!;
        }

        var dll = Path.Combine(repo.FullName, "stubs", "SyncSite", "bin", configuration, "net10.0", "SyncSite.dll");
        // ArgumentList passes each item as its own argument, so paths with spaces need no quoting.
        var start = new ProcessStartInfo("dotnet") { ArgumentList = { dll, "--urls", url, "--keys", keys } };
        // The double underscore is the .NET configuration section separator; raising the default
        // log level to Warning keeps the site's console output quiet.
        start.Environment["Logging__LogLevel__Default"] = "Warning";
        _site = Process.Start(start)!;

        using var client = new HttpClient();
        // Polls every 200 ms until the site answers, for up to 300 retries (about a minute) while
        // the process is alive; after that, or once the process exits, the filter no longer
        // matches and the exception ends the test.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                // Any HTTP response counts as ready, even an error status, since GetAsync throws
                // only when the connection fails.
                await client.GetAsync(url + "/api/sync/v1/snapshot");
                return url;
            }
            catch (HttpRequestException) when (attempt < 300 && !_site.HasExited)
            {
                await Task.Delay(200);
            }
        }
    }

    [AvaloniaFact]
    public async Task NoteSyncsThroughLocalFolder()
    {
        var first = await OpenAsync("first");
        var second = await OpenAsync("second");
        await first.CreateNoteAsync();
        first.SelectedTitle = "Folder note";
        await first.SaveCurrentNoteAsync();

        var folder = Path.Combine(_root, "sync");
        await SyncToAsync(first, SyncMethod.LocalFolder, folder);
        // The first sync pushes the note into the folder, and the second pulls it in and adds the
        // second device, giving two synced devices.
        await SyncToAsync(second, SyncMethod.LocalFolder, folder);

        Assert.Contains(second.Notes, note => note.Title == "Folder note");
        Assert.Equal(2, second.SyncedDevices.Count);
        // Notes are kept in the folder as .txt files whose text begins with the title.
        Assert.Contains(Directory.GetFiles(Path.Combine(folder, "notes", "files"), "*.txt"), path => File.ReadAllText(path).StartsWith("Folder note", StringComparison.Ordinal));
        // Passing the path as the message names whichever expected file is missing.
        Assert.All(new[] { "daily/standups.json", "daily/todos.json", "devices/synced-devices.json" }, path => Assert.True(File.Exists(Path.Combine(folder, path)), path));

        second.SelectedNote = second.Notes.Single(note => note.Title == "Folder note");
        await second.DeleteCurrentNoteAsync();
        await second.SyncAsync();
        // A delete on the second device, once synced, removes the note's file from the shared
        // folder.
        Assert.DoesNotContain(Directory.GetFiles(Path.Combine(folder, "notes", "files"), "*.txt"), path => File.ReadAllText(path).StartsWith("Folder note", StringComparison.Ordinal));
    }

    [AvaloniaFact]
    public async Task NoteAndSharedFileSyncThroughSiteStandIn()
    {
        // The site is started with "good-key" as its only accepted key.
        var url = await StartSiteAsync("good-key");
        var first = await OpenAsync("first");
        var second = await OpenAsync("second");
        await first.CreateNoteAsync();
        first.SelectedTitle = "Site note";
        await first.SaveCurrentNoteAsync();
        var file = Path.Combine(_root, "hello.txt");
        await File.WriteAllTextAsync(file, "hello site");
        first.SharedFileImportPath = file;
        await first.ImportSharedFileAsync();

        await SyncToAsync(first, SyncMethod.RalvavelUtilitiesSite, url, "good-key");
        await SyncToAsync(second, SyncMethod.RalvavelUtilitiesSite, url, "good-key");

        Assert.StartsWith("Synced ", second.Status);
        Assert.Contains(second.Notes, note => note.Title == "Site note");
        Assert.Equal(2, second.SyncedDevices.Count);
        var shared = Assert.Single(second.SharedFiles);
        // The shared file's bytes reach the second device's own shared-files folder under the blob
        // name from its listing.
        Assert.Equal("hello site", await File.ReadAllTextAsync(Path.Combine(_root, "second", "shared-files", shared.BlobFileName)));
    }

    [AvaloniaFact]
    public async Task WrongApiKeyIsReportedInStatus()
    {
        var url = await StartSiteAsync("good-key");
        var vm = await OpenAsync("first");

        await SyncToAsync(vm, SyncMethod.RalvavelUtilitiesSite, url, "wrong-key");

        // The site's refusal must surface as this exact status text.
        Assert.Equal("Unknown API key.", vm.Status);
    }

    [AvaloniaFact]
    public async Task NoteEditAndSettingsSurviveReload()
    {
        var vm = await OpenAsync("data");
        await vm.CreateNoteAsync();
        vm.SelectedTitle = "Edited";
        vm.SelectedContent = "Body";
        await vm.SaveCurrentNoteAsync();
        await vm.CreateNoteAsync();
        // The id is captured before deletion so the reload can check that the note stays gone.
        var deletedId = vm.SelectedNote!.Id;
        await vm.DeleteCurrentNoteAsync();
        vm.SelectedSyncMethod = SyncMethod.RalvavelUtilitiesSite;
        vm.SyncTarget = "http://127.0.0.1:5080";
        vm.SyncApiKey = "k1";
        vm.AutoUpdateEnabled = false;
        await vm.SaveSettingsAsync();
        Assert.Equal("Sync settings saved.", vm.Status);

        // Reopening "data" reads the same directory back, so everything asserted below comes from
        // disk.
        var reloaded = await OpenAsync("data");
        // With AutoUpdateEnabled off, the reopened model reports automatic sync as disabled.
        Assert.Equal("Automatic sync is disabled for this device.", reloaded.Status);

        Assert.Contains(reloaded.Notes, note => note.Title == "Edited" && note.Content == "Body");
        Assert.DoesNotContain(reloaded.Notes, note => note.Id == deletedId);
        Assert.Equal(SyncMethod.RalvavelUtilitiesSite, reloaded.SelectedSyncMethod);
        Assert.Equal(("http://127.0.0.1:5080", "k1"), (reloaded.SyncTarget, reloaded.SyncApiKey));
    }

    [AvaloniaFact]
    public async Task ImportedSharedFileIsListedWithItsSize()
    {
        var vm = await OpenAsync("data");
        var file = Path.Combine(_root, "five.bin");
        // Five zero bytes; the listing must report the size in bytes as a long, 5L.
        await File.WriteAllBytesAsync(file, new byte[5]);
        vm.SharedFileImportPath = file;

        await vm.ImportSharedFileAsync();

        var shared = Assert.Single(vm.SharedFiles);
        Assert.Equal(("five.bin", 5L), (shared.FileName, shared.SizeBytes));
    }
}
