using System;

namespace Dravinor.Tasks
{
    /// <summary>
    /// Tasks of overlapping types do not run together in one owner's queue; NoneBlocking never
    /// blocks.
    /// </summary>
    [Flags]
    public enum TaskType
    {
        NoneBlocking = 0,
        MetaDownload = 1 << 0,
        MetaUpload = 1 << 1,
        FileDownload = 1 << 2,
        FileUpload = 1 << 3,
        FileSync = FileDownload | FileUpload,
        Upload = MetaUpload | FileUpload
    }
}
