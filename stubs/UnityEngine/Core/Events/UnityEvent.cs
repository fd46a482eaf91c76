// Stand-in for UnityEngine.Events.UnityEvent and UnityEvent<T> (Unity engine): listener lists invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
        public abstract int GetPersistentEventCount();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_Listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction call) => m_Listeners.Remove(call);
        public override void RemoveAllListeners() => m_Listeners.Clear();
        /// <summary>
        /// Always 0 in this stub; Unity counts the listeners set up in the inspector.
        /// </summary>
        public override int GetPersistentEventCount() => 0;
        public void Invoke() { foreach (var l in m_Listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Listeners.Remove(call);
        public override void RemoveAllListeners() => m_Listeners.Clear();
        public override int GetPersistentEventCount() => 0;
        public void Invoke(T0 arg0) { foreach (var l in m_Listeners.ToArray()) l(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> m_Listeners = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => m_Listeners.Remove(call);
        public override void RemoveAllListeners() => m_Listeners.Clear();
        public override int GetPersistentEventCount() => 0;
        public void Invoke(T0 arg0, T1 arg1) { foreach (var l in m_Listeners.ToArray()) l(arg0, arg1); }
    }
}
