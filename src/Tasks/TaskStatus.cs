/*
 * Task states as distinct bit flags that can be combined; None is zero.
 */
using System;

namespace Dravinor.Tasks
{
    [Flags]
    public enum TaskStatus
    {
        None = 0,
        Initialized = 1 << 0,
        Waiting = 1 << 1,
        Running = 1 << 2,
        Successful = 1 << 3,
        Failed = 1 << 4,
        Cancelled = 1 << 5
    }
}
