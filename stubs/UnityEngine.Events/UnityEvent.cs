// Stand-in for UnityEngine.Events (Unity is not here): UnityAction delegates and UnityEvent with run-time listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added at run time are kept, whereas Unity's UnityEventBase also stores
        /// persistent calls set in the Inspector and runs them on Invoke.
        /// </summary>
        [NonSerialized] protected List<Delegate> m_calls;
        protected void Add(Delegate call) { if (call == null) return; if (m_calls == null) m_calls = new List<Delegate>(); m_calls.Add(call); }
        protected void Remove(Delegate call) { if (m_calls != null) m_calls.Remove(call); }
        protected Delegate[] Calls() { return m_calls == null ? Array.Empty<Delegate>() : m_calls.ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (UnityAction c in Calls()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls()) c(arg0); }
    }
}
