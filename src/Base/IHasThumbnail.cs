/*
 * Declares a read-only SyncableFile thumbnail that implementing types expose.
 */
using Dravinor.Data;

namespace Dravinor.Base
{
    public interface IHasThumbnail
    {
        SyncableFile ThumbnailFile { get; }
    }
}
