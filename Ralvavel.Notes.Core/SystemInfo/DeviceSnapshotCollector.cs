using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.SystemInfo;

/// <summary>
/// Reads what this machine can tell about itself; values it cannot tell stay "Unavailable" or null.
/// </summary>
public static class DeviceSnapshotCollector
{
    private const string Unavailable = "Unavailable";

    public static string GetSystemDeviceName() => Environment.MachineName;

    public static SyncedDevice Collect(string deviceId, string deviceName, string dataRoot, DateTimeOffset seenUtc)
    {
        var device = new SyncedDevice
        {
            DeviceId = deviceId,
            DeviceName = deviceName,
            Platform = RuntimeInformation.OSDescription,
            FirstSeenUtc = seenUtc,
            LastSeenUtc = seenUtc,
            IpAddress = GetIpAddress(),
            UserAccount = string.IsNullOrWhiteSpace(Environment.UserName) ? Unavailable : Environment.UserName,
            // This machine has no location source.
            LastKnownCoordinates = Unavailable
        };

        try
        {
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(dataRoot))!);
            device.DriveFreeBytes = drive.AvailableFreeSpace;
            device.DriveUsedBytes = drive.TotalSize - drive.TotalFreeSpace;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException)
        {
        }

        var memory = GC.GetGCMemoryInfo();
        if (memory.TotalAvailableMemoryBytes > 0 && memory.MemoryLoadBytes > 0)
        {
            device.RamInUseBytes = memory.MemoryLoadBytes;
            device.RamAvailableBytes = memory.TotalAvailableMemoryBytes - memory.MemoryLoadBytes;
        }

        return device;
    }

    private static string GetIpAddress()
    {
        try
        {
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                .Select(unicast => unicast.Address)
                .FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            return address?.ToString() ?? Unavailable;
        }
        catch (NetworkInformationException)
        {
            return Unavailable;
        }
    }
}
