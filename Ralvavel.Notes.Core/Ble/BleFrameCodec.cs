namespace Ralvavel.Notes.Core.Ble;

public static class BleFrameCodec
{
    /// <summary>
    /// The first BLE advertising channel.
    /// </summary>
    public const string DefaultChannel = "37";
}
