/*
 * Tells whether a tracked signal source is Wi-Fi or Bluetooth; WifiAccessPointObservation defaults
 * to Wi-Fi.
 */
namespace Ralvavel.Notes.Core.Models;

public enum FoxHuntSourceKind
{
    Wifi,
    Bluetooth
}
