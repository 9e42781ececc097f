// Stand-in for UnityEngine.MonoBehaviour (Unity is not here): lifecycle state, coroutines and InvokeRepeating;
// the scheduling lives in StandIn/Lifecycle.cs and StandIn/Engine.cs.
using System;
using System.Collections;
using StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_awoken, m_onEnabled, m_started, m_startQueued;

        /// <summary>
        /// This stub does not check for a null routine, so a null routine is passed to the
        /// Coroutine as it is, unlike Unity, which throws NullReferenceException at once for a null
        /// routine.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Lifecycle.s_coroutines.Add(co);
            co.Advance();
            return co;
        }
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopAllCoroutines() => Lifecycle.StopCoroutines(this);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Lifecycle.AddInvoke(this, methodName, time, repeatRate);
    }
}
