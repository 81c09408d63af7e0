/*
 * Runs a folder browser and a single-file change monitor for the tools window. Every folder change
 * goes through NavigateFileBrowserTo, which checks the path, pushes the previous folder onto
 * _fileBrowserBackHistory when asked, updates _currentFileBrowserFolder and FileBrowserPath, and
 * then RefreshFileBrowser rebuilds FileBrowserEntries. InitializeFileTools must run once before
 * the monitor is used, because it attaches the handler that receives monitor events. Those events
 * are posted to the UI thread and added to the top of FileMonitorLogEntries. StartFileMonitor and
 * StopFileMonitor set IsFileMonitorActive, and the status text depends on that flag.
 */
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.UI.ViewModels;

public sealed partial class MainViewModel
{
    /// <summary>
    /// The full path of the folder that was last opened. FileBrowserPath can hold text the user is
    /// still typing, so history entries come from this field instead. It stays empty until the
    /// first successful navigation, so that navigation records no history.
    /// </summary>
    private string _currentFileBrowserFolder = string.Empty;

    public bool IsFileToolsWindowOpen
    {
        get => _isFileToolsWindowOpen;
        set => SetProperty(ref _isFileToolsWindowOpen, value);
    }

    public string FileMonitorPath
    {
        get => _fileMonitorPath;
        set => SetProperty(ref _fileMonitorPath, value);
    }

    public string FileMonitorStatus
    {
        get => _fileMonitorStatus;
        set => SetProperty(ref _fileMonitorStatus, value);
    }

    public bool IsFileMonitorActive
    {
        get => _isFileMonitorActive;
        set => SetProperty(ref _isFileMonitorActive, value);
    }

    public string FileBrowserPath
    {
        get => _fileBrowserPath;
        set => SetProperty(ref _fileBrowserPath, value);
    }

    public string FileBrowserStatus
    {
        get => _fileBrowserStatus;
        set => SetProperty(ref _fileBrowserStatus, value);
    }

    public FileBrowserLocationDisplayItem? SelectedFileBrowserLocation
    {
        get => _selectedFileBrowserLocation;
        set => SetProperty(ref _selectedFileBrowserLocation, value);
    }

    public FileBrowserEntryDisplayItem? SelectedFileBrowserEntry
    {
        get => _selectedFileBrowserEntry;
        set => SetProperty(ref _selectedFileBrowserEntry, value);
    }

    private void InitializeFileTools()
    {
        // The handler is subscribed once here, which is why opening the window again does not
        // subscribe it again.
        _fileMonitor.EventRecorded += OnFileMonitorEventRecorded;

        RefreshFileBrowserLocations();
        // This is Documents if it exists, otherwise the user profile. If that path is also blank,
        // no navigation happens and the listing stays empty.
        var initialPath = ResolveInitialFileBrowserPath();
        if (!string.IsNullOrWhiteSpace(initialPath))
        {
            NavigateFileBrowserTo(initialPath, addToHistory: false);
        }
    }

    public void OpenFileToolsWindow()
    {
        IsSyncedDevicesWindowOpen = false;
        IsNetworkToolsWindowOpen = false;
        IsImageToolsWindowOpen = false;
        IsTextToolsWindowOpen = false;
        IsEncodingToolsWindowOpen = false;
        IsGeoToolsWindowOpen = false;
        IsAwsToolsWindowOpen = false;
        IsCameraToolsWindowOpen = false;
        IsAudioToolsWindowOpen = false;
        IsMathToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsQaToolsWindowOpen = false;
        IsDailyToolsWindowOpen = false;
        IsFileToolsWindowOpen = true;
        // The browser keeps its folder between openings. It falls back to the initial path only
        // when that folder no longer exists.
        RefreshFileBrowserLocations();
        // An existing path is listed again as it stands, without going through
        // NavigateFileBrowserTo, so reopening the window adds no history entry.
        if (!Directory.Exists(FileBrowserPath))
        {
            var initialPath = ResolveInitialFileBrowserPath();
            if (!string.IsNullOrWhiteSpace(initialPath))
            {
                NavigateFileBrowserTo(initialPath, addToHistory: false);
            }
        }
        else
        {
            RefreshFileBrowser();
        }

        // Only the status text is rebuilt here. Closing the window just clears its flag, so a
        // running monitor keeps logging while the window is hidden.
        if (IsFileMonitorActive && !string.IsNullOrWhiteSpace(FileMonitorPath))
        {
            FileMonitorStatus = "Monitoring " + FileMonitorPath + " for changes.";
        }
    }

    public void CloseFileToolsWindow()
    {
        IsFileToolsWindowOpen = false;
    }

    public void SetFileMonitorPath(string filePath)
    {
        // The path is only trimmed here. The monitor resolves the final path when it starts.
        FileMonitorPath = filePath.Trim();
        FileMonitorStatus = "Selected file: " + FileMonitorPath;
        Status = "File monitor target updated.";
    }

    public void StartFileMonitor()
    {
        try
        {
            // If Start throws one of the caught exceptions, the lines after it are skipped.
            // IsFileMonitorActive then keeps its earlier value, and FileMonitorPath keeps the
            // typed text.
            _fileMonitor.Start(FileMonitorPath);
            // The path the monitor resolved replaces the typed text, so the status and log show
            // the real path.
            FileMonitorPath = _fileMonitor.MonitoredFilePath;
            IsFileMonitorActive = true;

            // If the file does not exist yet, its size is reported as 0 rather than treated as an
            // error.
            var currentSizeBytes = File.Exists(FileMonitorPath)
                ? new FileInfo(FileMonitorPath).Length
                : 0L;

            // Each entry is inserted at index 0, so "Current size" ends up above "Started" in the
            // newest-first log.
            AddFileMonitorLogEntry("Started", FileMonitorPath, "File monitoring started.");
            AddFileMonitorLogEntry(
                "Current size",
                FileMonitorPath,
                "The file is currently " + currentSizeBytes.ToString("N0", System.Globalization.CultureInfo.CurrentCulture) + " bytes.");

            // "N0" adds group separators and no decimals. For example, 1234567 shows as
            // "1,234,567" under an en-US culture.
            FileMonitorStatus =
                $"Monitoring {FileMonitorPath} for changes. Current size: {currentSizeBytes.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)} bytes.";
            Status = "File monitoring started.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // Only these three exception types become a status message. Any other exception from
            // Start reaches the caller.
            FileMonitorStatus = exception.Message;
            Status = "File monitoring could not start.";
        }
    }

    public void StopFileMonitor()
    {
        // The guard reads the view model's flag and not the monitor itself, so it relies on Start
        // and Stop being the only code that sets the flag.
        if (!IsFileMonitorActive)
        {
            FileMonitorStatus = "The file monitor is not running.";
            return;
        }

        // The path is captured before Stop so the log and status still name the file that was
        // being watched.
        var path = FileMonitorPath;
        _fileMonitor.Stop();
        IsFileMonitorActive = false;
        AddFileMonitorLogEntry("Stopped", path, "File monitoring stopped.");
        FileMonitorStatus = string.IsNullOrWhiteSpace(path)
            ? "File monitoring stopped."
            : "Stopped monitoring " + path + ".";
        Status = "File monitoring stopped.";
    }

    public void ClearFileMonitorLog()
    {
        // This clears only the displayed log. A running monitor keeps adding new events
        // afterwards.
        FileMonitorLogEntries.Clear();
        FileMonitorStatus = IsFileMonitorActive && !string.IsNullOrWhiteSpace(FileMonitorPath)
            ? "Monitoring " + FileMonitorPath + " for changes. Log cleared."
            : "File monitor log cleared.";
        Status = "File monitor log cleared.";
    }

    public void NavigateFileBrowserToTypedPath()
        => NavigateFileBrowserTo(FileBrowserPath, addToHistory: true);

    public void NavigateFileBrowserBack()
    {
        // Back-history entries for folders that were deleted are discarded until an existing
        // folder is found. Each step back removes entries from the history for good.
        while (_fileBrowserBackHistory.Count > 0)
        {
            // The history list works as a stack, and its last element is the most recently left
            // folder.
            var previousPath = _fileBrowserBackHistory[^1];
            _fileBrowserBackHistory.RemoveAt(_fileBrowserBackHistory.Count - 1);
            if (!Directory.Exists(previousPath))
            {
                continue;
            }

            // Going back does not record history, so repeated Back presses do not loop between two
            // folders.
            NavigateFileBrowserTo(previousPath, addToHistory: false);
            return;
        }

        FileBrowserStatus = "There is no earlier folder in the browser history.";
    }

    public void NavigateFileBrowserUp()
    {
        if (string.IsNullOrWhiteSpace(FileBrowserPath))
        {
            FileBrowserStatus = "Choose a folder before navigating up.";
            return;
        }

        // The parent is taken from the text in FileBrowserPath, which may be typed and not yet
        // opened. For example, "C:\a\b" gives "C:\a".
        var currentDirectory = new DirectoryInfo(FileBrowserPath);
        // Parent is null at a drive or filesystem root, and the check below handles that case.
        var parentPath = currentDirectory.Parent?.FullName;
        if (string.IsNullOrWhiteSpace(parentPath))
        {
            FileBrowserStatus = "You are already at the top-level location for this path.";
            return;
        }

        NavigateFileBrowserTo(parentPath, addToHistory: true);
    }
    /// <summary>
    /// Opens a folder in the browser; a missing folder only reports itself and keeps the current
    /// listing.
    /// </summary>
    public void NavigateFileBrowserTo(string path, bool addToHistory)
    {
        // A null path becomes empty, so the message then reads "The folder '' does not exist."
        var trimmedPath = path?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(trimmedPath) || !Directory.Exists(trimmedPath))
        {
            FileBrowserStatus = $"The folder '{trimmedPath}' does not exist.";
            return;
        }

        // GetFullPath resolves a relative path against the process's current directory, so both
        // the history and the shown path always hold absolute paths.
        var fullPath = Path.GetFullPath(trimmedPath);
        // Opening the folder that is already current adds no entry. The ordinal comparison is
        // case-sensitive, so a differently cased spelling of the same folder is treated as a
        // different one.
        if (addToHistory &&
            !string.IsNullOrWhiteSpace(_currentFileBrowserFolder) &&
            !string.Equals(_currentFileBrowserFolder, fullPath, StringComparison.Ordinal))
        {
            // There is no forward history, so going back discards the folder that was left.
            _fileBrowserBackHistory.Add(_currentFileBrowserFolder);
        }

        _currentFileBrowserFolder = fullPath;
        FileBrowserPath = fullPath;
        RefreshFileBrowser();
    }

    /// <summary>
    /// Lists the current folder: folders first, then files, each by name.
    /// </summary>
    public void RefreshFileBrowser()
    {
        // The list is cleared before the try, so a failed read leaves it empty, with the exception
        // message as the status.
        FileBrowserEntries.Clear();
        try
        {
            var directory = new DirectoryInfo(FileBrowserPath);
            // Sorting ignores case, so "apple", "Banana" and "cherry" stay in that order instead
            // of capitals sorting first.
            var folders = directory.GetDirectories().OrderBy(folder => folder.Name, StringComparer.OrdinalIgnoreCase).ToList();
            var files = directory.GetFiles().OrderBy(file => file.Name, StringComparer.OrdinalIgnoreCase).ToList();
            foreach (var folder in folders)
            {
                FileBrowserEntries.Add(new FileBrowserEntryDisplayItem
                {
                    IsDirectory = true,
                    Name = folder.Name,
                    FullPath = folder.FullName,
                    TypeText = "Folder",
                    ModifiedText = folder.LastWriteTime.ToString("g", System.Globalization.CultureInfo.CurrentCulture),
                    SizeText = string.Empty
                });
            }

            foreach (var file in files)
            {
                FileBrowserEntries.Add(new FileBrowserEntryDisplayItem
                {
                    Name = file.Name,
                    FullPath = file.FullName,
                    TypeText = string.IsNullOrEmpty(file.Extension) ? "File" : file.Extension.TrimStart('.').ToUpperInvariant() + " file",
                    ModifiedText = file.LastWriteTime.ToString("g", System.Globalization.CultureInfo.CurrentCulture),
                    SizeText = FormatBytes(file.Length)
                });
            }

            // The counts cover everything listed, because no filter is applied to folders or
            // files.
            FileBrowserStatus = $"{folders.Count} folders and {files.Count} files in {directory.FullName}.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException)
        {
            FileBrowserStatus = exception.Message;
        }
    }

    public void RefreshFileBrowserLocations()
    {
        // The list is rebuilt from scratch on every call, so repeated calls do not add duplicates.
        FileBrowserLocations.Clear();
        foreach (var (label, folder) in new[]
                 {
                     ("Home", Environment.SpecialFolder.UserProfile),
                     ("Desktop", Environment.SpecialFolder.DesktopDirectory),
                     ("Documents", Environment.SpecialFolder.MyDocuments),
                     ("Pictures", Environment.SpecialFolder.MyPictures),
                     ("Music", Environment.SpecialFolder.MyMusic),
                     ("Videos", Environment.SpecialFolder.MyVideos)
                 })
        {
            var path = Environment.GetFolderPath(folder);
            // Special folders can resolve to the same path or to an empty string on some systems.
            // The empty ones fail Directory.Exists, and repeats are skipped by exact string
            // comparison.
            if (Directory.Exists(path) && FileBrowserLocations.All(location => location.FullPath != path))
            {
                FileBrowserLocations.Add(new FileBrowserLocationDisplayItem { Label = label, FullPath = path, CategoryText = "Folder" });
            }
        }

        // Only drives that are ready and either fixed or removable are listed, so network and
        // optical drives are left out. A drive root is not checked against the folders added
        // above.
        foreach (var drive in DriveInfo.GetDrives().Where(drive => drive.IsReady && drive.DriveType is DriveType.Fixed or DriveType.Removable))
        {
            FileBrowserLocations.Add(new FileBrowserLocationDisplayItem { Label = drive.Name, FullPath = drive.RootDirectory.FullName, CategoryText = "Drive" });
        }
    }

    private static string ResolveInitialFileBrowserPath()
    {
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        return Directory.Exists(documents)
            ? documents
            : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    }

    private void AddFileMonitorLogEntry(string eventType, string path, string details)
    {
        // Inserting at index 0 keeps the log newest first. The timestamp is the time the entry is
        // added, not the time the file changed.
        FileMonitorLogEntries.Insert(0, new FileMonitorLogEntryDisplayItem
        {
            TimestampText = DateTime.Now.ToString("G", System.Globalization.CultureInfo.CurrentCulture),
            EventType = eventType,
            PathText = path,
            DetailsText = details
        });
    }

    /// <summary>
    /// The watcher raises events on a pool thread, so the log is changed on the UI thread.
    /// </summary>
    private void OnFileMonitorEventRecorded(object? sender, FileMonitorEventRecord record)
    {
        // Post queues the work and returns at once, so the monitor's thread does not wait for the
        // UI. The record is captured by the closure and read when the UI thread runs it.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            AddFileMonitorLogEntry(record.EventType, record.FullPath, record.Details));
    }
}
