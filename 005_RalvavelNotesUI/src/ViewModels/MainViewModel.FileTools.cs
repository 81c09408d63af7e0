using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.UI.ViewModels;

public sealed partial class MainViewModel
{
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
        IsQaToolsWindowOpen = false;
        IsDailyToolsWindowOpen = false;
        IsFileToolsWindowOpen = true;
        // The browser keeps its folder between openings. It falls back to the initial path only
        // when that folder no longer exists.
        RefreshFileBrowserLocations();
        // Unlike the daily tools window, this one does not close the anagram or scrabble windows.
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
        FileMonitorPath = filePath.Trim();
        FileMonitorStatus = "Selected file: " + FileMonitorPath;
        Status = "File monitor target updated.";
    }

    public void StartFileMonitor()
    {
        try
        {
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

            AddFileMonitorLogEntry("Started", FileMonitorPath, "File monitoring started.");
            AddFileMonitorLogEntry(
                "Current size",
                FileMonitorPath,
                "The file is currently " + currentSizeBytes.ToString("N0", System.Globalization.CultureInfo.CurrentCulture) + " bytes.");

            FileMonitorStatus =
                $"Monitoring {FileMonitorPath} for changes. Current size: {currentSizeBytes.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)} bytes.";
            Status = "File monitoring started.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            FileMonitorStatus = exception.Message;
            Status = "File monitoring could not start.";
        }
    }

    public void StopFileMonitor()
    {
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
}
