/*
 * Mutable release metadata that defaults to version "0.1.0", the UTC instant of construction, and
 * an empty entry point and package file name.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class AppReleaseManifest
{
    public string Version { get; set; } = "0.1.0";
    public DateTimeOffset PublishedUtc { get; set; } = DateTimeOffset.UtcNow;
    public string EntryPoint { get; set; } = string.Empty;
    public string PackageFileName { get; set; } = string.Empty;
}
