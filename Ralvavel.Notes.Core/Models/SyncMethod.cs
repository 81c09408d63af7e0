/*
 * Identifies a sync transport; each ISyncProvider reports one through its Method property.
 */
namespace Ralvavel.Notes.Core.Models;

public enum SyncMethod
{
    LocalFolder = 0,
    RalvavelUtilitiesSite = 1,
    Sftp = 2
}
