// Stand-in for UnityEngine (Unity engine): UnityEngine.Events (UnityAction, UnityEvent). Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized, so a copy of the object starts without them.
        [NonSerialized]
        private List<Delegate> calls;

        internal void AddCall(Delegate call)
        {
            if (calls == null)
                calls = new List<Delegate>();
            calls.Add(call);
        }

        internal void RemoveCall(Delegate call)
        {
            if (calls != null)
                calls.RemoveAll(c => c.Equals(call));
        }

        internal Delegate[] Calls()
        {
            return calls == null ? new Delegate[0] : calls.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        /// <summary>
        /// Only listeners added at run time are called here; Unity's UnityEvent also calls the
        /// persistent listeners set in the Inspector.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction call in Calls())
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls())
                call(arg0);
        }
    }
}
