// Stand-in for UnityEngine.Coroutine (Unity engine): handle of a running coroutine.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal bool m_Done;
        internal Coroutines.Wait m_Wait;
        internal int m_Frame;
        internal float m_Until;
        internal AsyncOperation m_Async;
        internal Coroutine() { }
    }
}
