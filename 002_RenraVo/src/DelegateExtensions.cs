/*
 * Null-safe invocation of callbacks; each returns true if there was something to invoke.
 */
using System;
using UnityEngine.Events;

public static class DelegateExtensions {
    public static bool InvokeIfNotNull(this Action a) {
        if (a == null) return false;
        a();
        return true;
    }

    public static bool InvokeIfNotNull<T1>(this Action<T1> a, T1 p1) {
        if (a == null) return false;
        a(p1);
        return true;
    }

    public static bool InvokeIfNotNull<T1, T2>(this Action<T1, T2> a, T1 p1, T2 p2) {
        if (a == null) return false;
        a(p1, p2);
        return true;
    }

    public static bool InvokeIfNotNull<T1, T2, T3>(this Action<T1, T2, T3> a, T1 p1, T2 p2, T3 p3) {
        if (a == null) return false;
        a(p1, p2, p3);
        return true;
    }

    public static bool InvokeIfNotNull<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> a, T1 p1, T2 p2, T3 p3, T4 p4) {
        if (a == null) return false;
        a(p1, p2, p3, p4);
        return true;
    }

    public static bool InvokeIfNotNull(this UnityEvent e) {
        if (e == null) return false;
        e.Invoke();
        return true;
    }

    public static bool InvokeIfNotNull<T1>(this UnityEvent<T1> e, T1 p1) {
        if (e == null) return false;
        e.Invoke(p1);
        return true;
    }
}
