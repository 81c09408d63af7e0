/*
 * Immutable options for one video capture; resolution and zoom are text, defaulting to "1280x720"
 * and "1.0".
 */
namespace Ralvavel.Notes.Core.Models;

public sealed record VideoCaptureOptions
{
    public string DeviceIdentifier { get; init; } = string.Empty;
    public string Resolution { get; init; } = "1280x720";
    public string Zoom { get; init; } = "1.0";
    public string OutputPath { get; init; } = string.Empty;
}
