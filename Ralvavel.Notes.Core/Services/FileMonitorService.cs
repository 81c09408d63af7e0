using System.Globalization;
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.Services;

/// <summary>
/// Watches one file and raises EventRecorded for each change, creation, deletion or rename of it.
/// Events arrive on a thread-pool thread, not the thread that called Start.
/// </summary>
public sealed class FileMonitorService
{
    private FileSystemWatcher? _watcher;

    public event EventHandler<FileMonitorEventRecord>? EventRecorded;

    /// <summary>
    /// The full path being watched, or empty when the monitor is stopped.
    /// </summary>
    public string MonitoredFilePath { get; private set; } = string.Empty;

    /// <summary>
    /// The file itself may not exist yet, but its folder must. Starting again replaces the
    /// previous watch.
    /// </summary>
    public void Start(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new InvalidOperationException("Choose a file to monitor first.");
        }

        string fullPath;
        try
        {
            fullPath = Path.GetFullPath(path.Trim());
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            throw new InvalidOperationException("The file path is not valid: " + path, exception);
        }

        if (Directory.Exists(fullPath))
        {
            throw new InvalidOperationException("The path is a folder, not a file: " + fullPath);
        }

        var directory = Path.GetDirectoryName(fullPath);
        if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
        {
            throw new DirectoryNotFoundException("The folder for this file does not exist: " + (directory ?? fullPath));
        }

        Stop();

        var watcher = new FileSystemWatcher(directory, Path.GetFileName(fullPath))
        {
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size,
            IncludeSubdirectories = false,
        };
        watcher.Changed += OnChanged;
        watcher.Created += OnCreated;
        watcher.Deleted += OnDeleted;
        watcher.Renamed += OnRenamed;
        watcher.Error += OnError;

        try
        {
            watcher.EnableRaisingEvents = true;
        }
        catch (Exception exception) when (exception is ArgumentException or PlatformNotSupportedException)
        {
            watcher.Dispose();
            throw new IOException("The file could not be watched: " + exception.Message, exception);
        }

        _watcher = watcher;
        MonitoredFilePath = fullPath;
    }

    public void Stop()
    {
        var watcher = _watcher;
        _watcher = null;
        MonitoredFilePath = string.Empty;
        if (watcher is null)
        {
            return;
        }

        watcher.EnableRaisingEvents = false;
        watcher.Dispose();
    }

    private void OnChanged(object sender, FileSystemEventArgs e)
        => Record("Changed", e.FullPath, "The file was modified. " + DescribeSize(e.FullPath));

    private void OnCreated(object sender, FileSystemEventArgs e)
        => Record("Created", e.FullPath, "The file was created. " + DescribeSize(e.FullPath));

    private void OnDeleted(object sender, FileSystemEventArgs e)
        => Record("Deleted", e.FullPath, "The file was deleted.");

    private void OnRenamed(object sender, RenamedEventArgs e)
    {
        // The watch follows the name, not the file: renaming away reads as the file disappearing,
        // renaming onto the name (as many editors save) as it being replaced.
        var renamedAway = string.Equals(e.OldFullPath, MonitoredFilePath, StringComparison.Ordinal);
        Record(
            "Renamed",
            renamedAway ? e.OldFullPath : e.FullPath,
            renamedAway
                ? "The file was renamed to " + e.FullPath + "."
                : "The file was replaced by " + e.OldFullPath + ". " + DescribeSize(e.FullPath));
    }

    private void OnError(object sender, ErrorEventArgs e)
        => Record("Error", MonitoredFilePath, "The watcher reported an error: " + e.GetException().Message);

    private void Record(string eventType, string fullPath, string details)
    {
        EventRecorded?.Invoke(this, new FileMonitorEventRecord
        {
            OccurredUtc = DateTimeOffset.UtcNow,
            EventType = eventType,
            FullPath = fullPath,
            Details = details,
        });
    }

    private static string DescribeSize(string fullPath)
    {
        try
        {
            var file = new FileInfo(fullPath);
            return file.Exists
                ? "Size: " + file.Length.ToString("N0", CultureInfo.CurrentCulture) + " bytes."
                : "The file is no longer there.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return "Size unavailable: " + exception.Message;
        }
    }
}
