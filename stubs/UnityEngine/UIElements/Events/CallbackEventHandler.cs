// Stand-in for UnityEngine.UIElements.CallbackEventHandler (Unity UI Toolkit): callback registration and the per-element event hooks.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class CallbackEventHandler : IEventHandler
    {
        sealed class Registration
        {
            public Type eventType;
            public Delegate callback;
            public object userArgs;
            public Action<EventBase> invoke;
            public TrickleDown phase;
            public bool once;
            public bool removed;
        }

        List<Registration> m_Callbacks;

        void Register(Type type, Delegate callback, object userArgs, Action<EventBase> invoke, TrickleDown phase, bool once)
        {
            if (callback == null) return;
            m_Callbacks ??= new List<Registration>();
            foreach (var r in m_Callbacks)
                if (!r.removed && r.eventType == type && r.phase == phase && r.callback.Equals(callback))
                {
                    r.userArgs = userArgs;
                    r.invoke = invoke;
                    return;
                }
            m_Callbacks.Add(new Registration { eventType = type, callback = callback, userArgs = userArgs, invoke = invoke, phase = phase, once = once });
        }

        void Unregister(Type type, Delegate callback, TrickleDown phase)
        {
            if (m_Callbacks == null || callback == null) return;
            for (int i = m_Callbacks.Count - 1; i >= 0; i--)
            {
                var r = m_Callbacks[i];
                if (r.eventType == type && r.phase == phase && r.callback.Equals(callback))
                {
                    r.removed = true;
                    m_Callbacks.RemoveAt(i);
                }
            }
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Register(typeof(TEventType), callback, null, e => callback((TEventType)e), useTrickleDown, false);

        public void RegisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Register(typeof(TEventType), callback, userArgs, e => callback((TEventType)e, userArgs), useTrickleDown, false);

        public void RegisterCallbackOnce<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Register(typeof(TEventType), callback, null, e => callback((TEventType)e), useTrickleDown, true);

        public void RegisterCallbackOnce<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Register(typeof(TEventType), callback, userArgs, e => callback((TEventType)e, userArgs), useTrickleDown, true);

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Unregister(typeof(TEventType), callback, useTrickleDown);

        public void UnregisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Unregister(typeof(TEventType), callback, useTrickleDown);

        internal bool HasCallbackFor(Type eventType) => m_Callbacks != null && m_Callbacks.Exists(r => !r.removed && r.eventType == eventType);

        public bool HasTrickleDownHandlers() => m_Callbacks != null && m_Callbacks.Exists(r => r.phase == TrickleDown.TrickleDown);

        public bool HasBubbleUpHandlers() => m_Callbacks != null && m_Callbacks.Exists(r => r.phase == TrickleDown.NoTrickleDown);

        public abstract void SendEvent(EventBase e);

        // Runs this element's part of a dispatch for the event's current phase.
        public void HandleEvent(EventBase evt)
        {
            if (evt == null) return;
            bool trickle = evt.propagationPhase == PropagationPhase.TrickleDown;
            InvokeCallbacks(evt, trickle);
            if (!evt.isImmediatePropagationStopped)
            {
                if (trickle) HandleEventTrickleDown(evt);
                else HandleEventBubbleUp(evt);
            }
        }

        internal void InvokeCallbacks(EventBase evt, bool trickle)
        {
            if (m_Callbacks == null || m_Callbacks.Count == 0) return;
            var phase = trickle ? TrickleDown.TrickleDown : TrickleDown.NoTrickleDown;
            var type = evt.GetType();
            foreach (var r in m_Callbacks.ToArray())
            {
                if (r.removed || r.phase != phase || r.eventType != type) continue;
                if (r.once)
                {
                    r.removed = true;
                    m_Callbacks.Remove(r);
                }
                try
                {
                    r.invoke(evt);
                }
                catch (Exception e)
                {
                    // As in Unity, a failing callback is logged and the dispatch goes on.
                    Debug.LogException(e);
                }
                if (evt.isImmediatePropagationStopped) break;
            }
        }

        internal void CallHandleEventTrickleDown(EventBase evt) => HandleEventTrickleDown(evt);
        internal void CallHandleEventBubbleUp(EventBase evt) => HandleEventBubbleUp(evt);

        protected virtual void HandleEventTrickleDown(EventBase evt) { }

        protected virtual void HandleEventBubbleUp(EventBase evt) { }
    }
}
