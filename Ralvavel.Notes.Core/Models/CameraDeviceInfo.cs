/*
 * Describes one camera device by display name, identifier and platform text, each defaulting to
 * empty.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class CameraDeviceInfo
{
    public string DisplayName { get; init; } = string.Empty;
    public string DeviceIdentifier { get; init; } = string.Empty;
    public string PlatformText { get; init; } = string.Empty;
}
