/*
 * Chooses between scanning a set of popular ports or a port range.
 */
namespace Ralvavel.Notes.Core.Models;

public enum PortScanType
{
    PopularPorts,
    PortRange
}
