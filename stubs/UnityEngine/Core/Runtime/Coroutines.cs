// Stand-in for the Unity engine's coroutine scheduler: steps IEnumerator stacks per frame phase.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Each coroutine is a stack of enumerators: a yielded IEnumerator is pushed and run in the
    /// same step, and a finished one is popped back to its caller. Start runs the first step at
    /// once, and the two Resume phases resume those whose wait has ended.
    /// </summary>
    internal static class Coroutines
    {
        internal enum Wait { None, Frame, Seconds, Realtime, EndOfFrame, Coroutine, Async }
        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static void Reset() => s_All.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Root = routine };
            c.m_Stack.Push(routine);
            s_All.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c) { if (c != null) End(c, false); }
        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in s_All.Where(c => c.m_Owner == (object)owner && c.m_Root == routine).ToList()) End(c, false);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in s_All.Where(c => c.m_Owner == (object)owner).ToList()) End(c, false);
        }

        static void End(Coroutine c, bool completed)
        {
            c.m_Done = true;
            s_All.Remove(c);
            if (!completed) return;
            var waiters = c.m_Waiters.ToList();
            c.m_Waiters.Clear();
            foreach (var w in waiters) if (!w.m_Done && w.m_Wait == Wait.Coroutine) Step(w);
        }

        static void Step(Coroutine c)
        {
            c.m_Wait = Wait.None;
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0) { End(c, true); return; }
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); End(c, false); return; }
                if (c.m_Done) return;
                if (!moved) { c.m_Stack.Pop(); continue; }
                switch (top.Current)
                {
                    case null: WaitFrame(c); return;
                    case WaitForSeconds w: c.m_Wait = Wait.Seconds; c.m_Until = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame: c.m_Wait = Wait.EndOfFrame; return;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        c.m_Wait = Wait.Coroutine; other.m_Waiters.Add(c); return;
                    case AsyncOperation op:
                        if (op.isDone) { WaitFrame(c); return; }
                        c.m_Wait = Wait.Async; c.m_Async = op; return;
                    case IEnumerator nested: c.m_Stack.Push(nested); continue;
                    // WaitForFixedUpdate and any other unrecognised value wait one frame here,
                    // whereas Unity resumes after WaitForFixedUpdate once a fixed-update step has
                    // run.
                    default: WaitFrame(c); return;
                }
            }
        }

        static void WaitFrame(Coroutine c) { c.m_Wait = Wait.Frame; c.m_Frame = EngineLoop.FrameCount + 1; }

        static bool Ready(Coroutine c) => c.m_Wait switch
        {
            Wait.Frame => EngineLoop.FrameCount >= c.m_Frame,
            Wait.Seconds => Time.time >= c.m_Until,
            Wait.Async => c.m_Async.isDone,
            _ => false
        };

        // After Update: resume coroutines waiting on a frame, on seconds or on an async operation.
        internal static void ResumeUpdatePhase()
        {
            foreach (var c in s_All.ToList())
                if (!c.m_Done && Object.IsAlive(c.m_Owner) && Ready(c)) Step(c);
        }

        internal static void ResumeEndOfFramePhase()
        {
            foreach (var c in s_All.ToList())
                if (!c.m_Done && Object.IsAlive(c.m_Owner) && c.m_Wait == Wait.EndOfFrame) Step(c);
        }
    }
}
