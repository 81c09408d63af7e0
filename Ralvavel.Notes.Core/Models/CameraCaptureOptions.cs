/*
 * Immutable set of camera capture settings, all held as strings, with defaults for resolution,
 * exposure, white balance and zoom.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed record CameraCaptureOptions
{
    public string DeviceIdentifier { get; init; } = string.Empty;
    public string Resolution { get; init; } = "1280x720";
    public string Exposure { get; init; } = "0";
    public string WhiteBalance { get; init; } = "6500";
    public string Zoom { get; init; } = "1.0";
    public string OutputPath { get; init; } = string.Empty;
}
