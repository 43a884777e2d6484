/*
 * The Unity main thread as a singleton MonoBehaviour: records the thread it was created on and runs
 * actions queued from other threads in its Update. getInstance() must be called once from the main
 * thread before worker threads use InvokeAsync/Invoke.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public class MainThread : MonoBehaviour {
    static MainThread instance;
    static int mainThreadId = -1;
    static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

    public static bool isReady { get { return instance != null; } }

    public static bool isMainThread { get { return mainThreadId == Thread.CurrentThread.ManagedThreadId; } }

    public static MainThread getInstance() {
        if (instance == null) {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            instance = Singleton.aEx_GetOrAddGOSingleton("MainThread").aEx_GetOrAddComponent<MainThread>();
        }
        return instance;
    }

    void Awake() {
        mainThreadId = Thread.CurrentThread.ManagedThreadId;
        if (instance == null) instance = this;
    }

    void Update() {
        Action a;
        while (queue.TryDequeue(out a)) {
            try {
                a();
            } catch (Exception e) {
                Log.e(e);
            }
        }
    }

    /// <summary> Queues the action; it runs in the next Update of the main thread (also when called from the main thread). </summary>
    /// <returns>true if the action was queued</returns>
    public static bool InvokeAsync(Action a) {
        if (a == null) return false;
        queue.Enqueue(a);
        return true;
    }

    /// <summary> Runs the action on the main thread and waits until it is done (at once when already on the main thread). </summary>
    public static void Invoke(Action a) {
        if (a == null) return;
        if (isMainThread) {
            a();
            return;
        }
        using (var done = new ManualResetEventSlim(false)) {
            queue.Enqueue(() => {
                try { a(); } finally { done.Set(); }
            });
            done.Wait();
        }
    }

    public static void startCoroutine(IEnumerator routine) {
        getInstance().StartCoroutine(routine);
    }
}
