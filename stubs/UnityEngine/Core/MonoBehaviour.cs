// Stand-in for UnityEngine (Unity engine): MonoBehaviour, coroutines, Invoke. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal readonly List<Engine.InvokeEntry> m_Invokes = new List<Engine.InvokeEntry>();

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            m_Coroutines.Add(c);
            c.Step();
            return c;
        }
        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine((IEnumerator)GetType().GetMethod(methodName, Engine.AnyInstance).Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in m_Coroutines.ToArray())
                if (c.m_Routine == routine) c.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop();
        }

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_Invokes.Add(new Engine.InvokeEntry { method = methodName, due = Time.time + time, repeat = repeatRate });
        }
        public void CancelInvoke() { m_Invokes.Clear(); }
        public void CancelInvoke(string methodName) { m_Invokes.RemoveAll(i => i.method == methodName); }
        public bool IsInvoking(string methodName) { return m_Invokes.Exists(i => i.method == methodName); }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Only 0 or 1 here. Unity reports fractional progress while loading.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// This is a plain event, so a handler added after Finish is never called. Unity calls a
        /// late handler at once if the operation has already completed.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Finish()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Time, FixedUpdate, EndOfFrame, Other }
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal Wait m_Wait;
        internal float m_Until;
        internal object m_On;
        internal bool m_Done;
        internal int m_Frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
            if (m_On is Coroutine child) child.Stop();
        }

        internal bool Ready(Wait phase)
        {
            if (m_Done) return false;
            switch (m_Wait)
            {
                case Wait.Frame: return phase == Wait.Frame && Time.frameCount > m_Frame;
                case Wait.Time: return phase == Wait.Frame && Time.frameCount > m_Frame && Time.time >= m_Until;
                case Wait.FixedUpdate: return phase == m_Wait && Engine.FixedSteps > m_Frame;
                case Wait.Other:
                    if (phase != Wait.Frame) return false;
                    if (m_On is Coroutine c) return c.m_Done;
                    return ((AsyncOperation)m_On).isDone;
                default: return phase == m_Wait;
            }
        }

        internal void Step()
        {
            bool more;
            try
            {
                more = m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Engine.LogException(e);
                more = false;
            }
            if (!more)
            {
                m_Done = true;
                m_Owner.m_Coroutines.Remove(this);
                return;
            }
            object y = m_Routine.Current;
            m_On = null;
            m_Frame = Time.frameCount;
            m_Wait = Wait.Frame;
            if (y is WaitForSeconds w)
            {
                m_Wait = Wait.Time;
                m_Until = Time.time + w.m_Seconds;
            }
            else if (y is WaitForFixedUpdate)
            {
                m_Wait = Wait.FixedUpdate;
                m_Frame = Engine.FixedSteps;
            }
            else if (y is WaitForEndOfFrame) m_Wait = Wait.EndOfFrame;
            else if (y is IEnumerator nested)
            {
                m_Wait = Wait.Other;
                m_On = m_Owner.StartCoroutine(nested);
            }
            else if (y is Coroutine || y is AsyncOperation)
            {
                m_Wait = Wait.Other;
                m_On = y;
            }
        }
    }
}
