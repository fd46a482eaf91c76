// Stand-in for UnityEngine.AsyncOperation (Unity engine): an operation that completes later; completed fires on the main thread.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_Done;
        Action<AsyncOperation> m_Completed;
        bool m_Fired;

        public bool isDone => m_Done;
        public virtual float progress => m_Done ? 1f : 0f;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { lock (this) { if (m_Fired) { Engine.MainThread.Enqueue(() => value(this)); return; } m_Completed += value; } }
            remove { lock (this) m_Completed -= value; }
        }

        // Marks the operation done (any thread); completed runs during the next Frame.
        internal void SetDone()
        {
            m_Done = true;
            Engine.MainThread.Enqueue(() =>
            {
                Action<AsyncOperation> cb;
                lock (this) { cb = m_Completed; m_Completed = null; m_Fired = true; }
                try { cb?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
            });
        }
    }
}
