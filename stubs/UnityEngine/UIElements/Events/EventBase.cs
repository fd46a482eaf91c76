// Stand-in for UnityEngine.UIElements.EventBase (Unity UI Toolkit): the base of every UI event, with propagation state.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine.UIElements
{
    public abstract class EventBase : IDisposable
    {
        static long s_NextTypeId;
        internal static long RegisterEventType() => Interlocked.Increment(ref s_NextTypeId);

        public abstract long eventTypeId { get; }
        public long timestamp { get; protected set; }
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool bubbles { get; protected set; }
        public bool tricklesDown { get; protected set; }
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }
        public bool dispatch { get; internal set; }

        // Pointer, mouse and click events skip disabled elements, as in Unity.
        internal virtual bool skipDisabledElements => false;

        protected EventBase()
        {
            Init();
        }

        protected virtual void Init()
        {
            timestamp = Panel.NowMs();
            target = null;
            currentTarget = null;
            propagationPhase = PropagationPhase.None;
            isPropagationStopped = false;
            isImmediatePropagationStopped = false;
            isDefaultPrevented = false;
        }

        public void StopPropagation() => isPropagationStopped = true;

        public void StopImmediatePropagation()
        {
            isPropagationStopped = true;
            isImmediatePropagationStopped = true;
        }

        public void PreventDefault() => isDefaultPrevented = true;

        /// <summary>
        /// Dispose does nothing in this stub, while Unity's Dispose hands a pooled event back to
        /// its pool.
        /// </summary>
        public virtual void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        static readonly long s_TypeId = RegisterEventType();

        public static long TypeId() => s_TypeId;

        public override long eventTypeId => s_TypeId;

        /// <summary>
        /// This stub builds a new event on every call, while Unity takes one from a pool and resets
        /// it.
        /// </summary>
        public static T GetPooled()
        {
            var e = new T();
            return e;
        }
    }
}
