/*
 * Mutable sync preferences: the chosen method, device name, auto-update switch and interval, and
 * connection settings for a local folder, a site URL with API key, and SFTP.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class SyncSettings
{
    public SyncMethod PreferredMethod { get; set; } = SyncMethod.LocalFolder;
    public string DeviceName { get; set; } = string.Empty;
    public bool AutoUpdateEnabled { get; set; } = true;
    /// <summary>
    /// Interval in minutes, 1 unless set; nothing here enforces a minimum.
    /// </summary>
    public int AutoSyncIntervalMinutes { get; set; } = 1;
    public string LocalFolderPath { get; set; } = string.Empty;
    public string RalvavelUtilitiesSiteUrl { get; set; } = string.Empty;
    public string RalvavelUtilitiesSiteApiKey { get; set; } = string.Empty;
    public string SftpHost { get; set; } = string.Empty;
    public string SftpRemotePath { get; set; } = "/ralvavel-notes";
    public string SftpUsername { get; set; } = string.Empty;
}
