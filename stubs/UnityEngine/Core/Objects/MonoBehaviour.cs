// Stand-in for UnityEngine.MonoBehaviour (Unity engine): scripted component with messages and coroutines.
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_OnEnabledCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);
        public static void print(object message) => Debug.Log(message);
    }
}
