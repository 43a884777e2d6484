// Stand-in for Unity's UnityEngine.Events (UnityAction delegates, UnityEventBase, UnityEvent and its generic forms):
// runtime listeners only, called in the order added; no persistent (inspector) listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> listeners = new List<Delegate>();

        protected void addDelegate(Delegate d) { if (d != null) listeners.Add(d); }

        protected void removeDelegate(Delegate d) { listeners.RemoveAll(x => x.Equals(d)); }

        // A copy is walked, so listeners added or removed during Invoke take effect on the next Invoke.
        protected Delegate[] currentListeners() { return listeners.ToArray(); }

        public void RemoveAllListeners() { listeners.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { addDelegate(call); }
        public void RemoveListener(UnityAction call) { removeDelegate(call); }
        public void Invoke() { foreach (var d in currentListeners()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { addDelegate(call); }
        public void RemoveListener(UnityAction<T0> call) { removeDelegate(call); }
        public void Invoke(T0 arg0) { foreach (var d in currentListeners()) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { addDelegate(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { removeDelegate(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (var d in currentListeners()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { addDelegate(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { removeDelegate(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var d in currentListeners()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { addDelegate(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { removeDelegate(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { foreach (var d in currentListeners()) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3); }
    }
}
