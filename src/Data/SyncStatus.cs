/*
 * Enumerates sync states; Unknown is zero, so it is the default value.
 */
namespace Dravinor.Data
{
    public enum SyncStatus
    {
        Unknown = 0,
        Synced,
        Outdated,
        Newer,
        Local,
        Syncing
    }
}
