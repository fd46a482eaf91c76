/*
 * Stamps each instance with the tick time of creation and of each RegisterChange call, so
 * HasUpdateSince can tell whether a change happened at or after a given tick.
 */
using System;

namespace Dravinor.Base
{
    public abstract class Observable : Serializable
    {
        protected long LastChangedTime { get; private set; } = -1L;

        protected Observable()
        {
            LastChangedTime = DateTime.Now.Ticks;
        }

        public virtual void RegisterChange()
        {
            LastChangedTime = DateTime.Now.Ticks;
        }

        public virtual bool HasUpdateSince(long timeTick)
        {
            return timeTick <= LastChangedTime;
        }

    }
}
