// Stand-in for Unity UI Toolkit's event dispatcher: trickle-down from the root to the target, then bubble up (for bubbling events).
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    internal static class EventDispatcher
    {
        /// <summary>
        /// This stub runs the whole dispatch at once, so an event sent from inside a callback nests
        /// inside the current one. Unity's dispatcher instead queues events sent during a dispatch
        /// and handles them after it ends.
        /// </summary>
        internal static void Dispatch(EventBase evt)
        {
            if (evt.target is not VisualElement target) return;

            var path = new List<VisualElement>();
            for (var e = target; e != null; e = e.hierarchy.parent) path.Add(e);

            evt.dispatch = true;
            VisualElement stoppedAt = null;
            bool Blocked(VisualElement el) =>
                stoppedAt != null && !(el == stoppedAt && !evt.isImmediatePropagationStopped);
            void Run(VisualElement el, bool trickle)
            {
                Invoke(el, target, evt, trickle);
                if (evt.isPropagationStopped && stoppedAt == null) stoppedAt = el;
            }
            try
            {
                // Trickle-down: from the root to the target.
                if (evt.tricklesDown)
                {
                    for (int i = path.Count - 1; i >= 0; i--)
                    {
                        if (Blocked(path[i])) break;
                        Run(path[i], true);
                    }
                }
                else
                {
                    Run(target, true);
                }

                // Bubble-up: the target, then (for bubbling events) its ancestors.
                int last = evt.bubbles ? path.Count : 1;
                for (int i = 0; i < last; i++)
                {
                    if (Blocked(path[i])) break;
                    Run(path[i], false);
                }
            }
            finally
            {
                evt.dispatch = false;
                evt.currentTarget = null;
                evt.propagationPhase = PropagationPhase.None;
            }
        }

        static void Invoke(VisualElement element, VisualElement target, EventBase evt, bool trickle)
        {
            if (evt.skipDisabledElements && !element.enabledInHierarchy) return;
            evt.currentTarget = element;
            evt.propagationPhase = element == target ? PropagationPhase.AtTarget : trickle ? PropagationPhase.TrickleDown : PropagationPhase.BubbleUp;
            if (evt is IMouseEventInternal me) me.UpdateLocalPosition(element);
            element.InvokeCallbacks(evt, trickle);
            if (evt.isImmediatePropagationStopped) return;
            try
            {
                if (trickle) element.CallHandleEventTrickleDown(evt);
                else element.CallHandleEventBubbleUp(evt);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
