// Stand-in for UnityEngine.Coroutine and the yield instructions (Unity is not here); the loop
// (StandIn/Lifecycle.cs) resumes them after Update, WaitForEndOfFrame at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_wait;
        int m_waitFrame;
        float m_resumeAt;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_stack.Push(routine); }
        internal void Stop() { m_done = true; m_stack.Clear(); }

        internal bool IsReady(bool endOfFrame)
        {
            if (m_wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount == m_waitFrame) return false;
            switch (m_wait)
            {
                case WaitForSeconds _: return Time.time >= m_resumeAt;
                case Coroutine co: return co.m_done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        internal void Advance()
        {
            while (!m_done && m_stack.Count > 0)
            {
                var e = m_stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Lifecycle.LogException(ex); Stop(); return; }
                if (!moved) { if (m_stack.Count > 0) m_stack.Pop(); continue; }
                m_wait = e.Current;
                if (m_wait is IEnumerator nested) { m_stack.Push(nested); continue; }
                m_waitFrame = Time.frameCount;
                if (m_wait is WaitForSeconds w) m_resumeAt = Time.time + w.m_Seconds;
                return;
            }
            m_done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_until;
        public WaitForSecondsRealtime(float time) { m_until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => m_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        internal float m_progress;
        Action<AsyncOperation> m_completed;

        public bool isDone => m_isDone;
        public float progress => m_progress;
        public event Action<AsyncOperation> completed
        {
            add { if (m_isDone) Lifecycle.Guard(() => value?.Invoke(this)); else m_completed += value; }
            remove { m_completed -= value; }
        }
        internal void Complete()
        {
            if (m_isDone) return;
            m_isDone = true;
            m_progress = 1f;
            var c = m_completed;
            m_completed = null;
            if (c != null) Lifecycle.Guard(() => c(this));
        }
    }
}
