/*
 * Synchronous event bus: listeners are registered per event name and owner object; Broadcast runs,
 * on the caller's thread, every listener of that event whose parameters fit the arguments (a
 * listener without parameters fits any call). Listeners of destroyed Unity-object owners are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public static class EventBus {
    class Listener {
        public object owner;
        public string eventName;
        public Delegate callback;
    }

    static readonly List<Listener> listeners = new List<Listener>();

    static void add(object owner, string eventName, Delegate cb) {
        if (cb == null) return;
        lock (listeners) listeners.Add(new Listener { owner = owner, eventName = eventName, callback = cb });
    }

    public static void AddEventListener(object owner, string eventName, Action cb) { add(owner, eventName, cb); }
    public static void AddEventListener<T1>(object owner, string eventName, Action<T1> cb) { add(owner, eventName, cb); }
    public static void AddEventListener<T1, T2>(object owner, string eventName, Action<T1, T2> cb) { add(owner, eventName, cb); }
    public static void AddEventListener<T1, T2, T3>(object owner, string eventName, Action<T1, T2, T3> cb) { add(owner, eventName, cb); }

    public static bool RemoveEventListener(object owner, string eventName) {
        lock (listeners) return listeners.RemoveAll(l => l.owner == owner && l.eventName == eventName) > 0;
    }

    public static void RemoveAllEventListeners(object owner) {
        lock (listeners) listeners.RemoveAll(l => l.owner == owner);
    }

    public static void RemoveAllEventListenersForEvent(string eventName) {
        lock (listeners) listeners.RemoveAll(l => l.eventName == eventName);
    }

    public static bool Broadcast<T1>(string eventName, T1 a1) { return Broadcast(eventName, new object[] { a1 }); }
    public static bool Broadcast<T1, T2>(string eventName, T1 a1, T2 a2) { return Broadcast(eventName, new object[] { a1, a2 }); }
    public static bool Broadcast<T1, T2, T3>(string eventName, T1 a1, T2 a2, T3 a3) { return Broadcast(eventName, new object[] { a1, a2, a3 }); }

    /// <returns>true if at least one listener ran</returns>
    public static bool Broadcast(string eventName, params object[] args) {
        if (args == null) args = new object[] { null };
        List<Listener> toCall;
        lock (listeners) {
            listeners.RemoveAll(l => l.owner is UnityEngine.Object o && o == null);
            toCall = listeners.Where(l => l.eventName == eventName).ToList();
        }
        bool anyRan = false;
        foreach (var l in toCall) {
            var ps = l.callback.GetType().GetMethod("Invoke").GetParameters();
            if (ps.Length == 0) {
                anyRan |= invoke(l, new object[0]);
            } else if (ps.Length == args.Length && fits(ps, args)) {
                anyRan |= invoke(l, args);
            }
        }
        return anyRan;
    }

    static bool fits(ParameterInfo[] ps, object[] args) {
        for (int i = 0; i < ps.Length; i++) {
            var t = ps[i].ParameterType;
            if (args[i] == null ? t.IsValueType && Nullable.GetUnderlyingType(t) == null : !t.IsInstanceOfType(args[i])) return false;
        }
        return true;
    }

    static bool invoke(Listener l, object[] args) {
        try {
            l.callback.DynamicInvoke(args);
        } catch (TargetInvocationException e) {
            Log.e("Listener for event " + l.eventName + " of " + l.owner + " failed", e.InnerException);
        }
        return true;
    }
}
