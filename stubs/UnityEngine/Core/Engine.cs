// Stand-in for Unity's player loop: the frame driver called by the console Player and by tests (single main thread).
// Frame(): time, posted actions, Start, Update, Invoke, coroutines, LateUpdate, end-of-frame coroutines, destroys.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation { public string method; public float time, repeat; }

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrameReal;

        // Fixed mode (default, for tests): every frame advances Time by frameDelta, with frameSleepMilliseconds of real
        // sleep so that background work (HTTP, files) gets time. Real-time mode (the Player): frames follow the clock.
        public static bool realTime;
        public static float frameDelta = 1f / 60f;
        public static int frameSleepMilliseconds = 1;
        public static Thread mainThread { get; private set; }
        public static bool quitRequested { get; internal set; }

        // Runs an action on the frame thread at the start of the next frame (any thread may call it).
        public static void Post(Action action) { posted.Enqueue(action); }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }

        // Runs frames until cond() holds (checked before each frame) or timeoutSeconds pass, of Time and of real time
        // both (what runs in the background takes real time, however fast the frames are); returns cond().
        public static bool RunUntil(Func<bool> cond, float timeoutSeconds) {
            float end = Time.time + timeoutSeconds;
            double realEnd = clock.Elapsed.TotalSeconds + timeoutSeconds;
            while (!cond()) {
                if (Time.time >= end && clock.Elapsed.TotalSeconds >= realEnd) return false;
                Frame();
            }
            return true;
        }

        public static void Frame() {
            mainThread = Thread.CurrentThread;
            advanceTime();
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var a); n--) safe(a);
            startPending();
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Lifecycle.send(mb, Lifecycle.Msg.Update);
            runInvokes();
            runCoroutines(false);
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Lifecycle.send(mb, Lifecycle.Msg.LateUpdate);
            runCoroutines(true);
            runDestroys();
        }

        public static void Reset() {
            foreach (var go in GameObject.sceneObjects().Where(g => g.transform.parent == null)) safe(() => destroyNow(go));
            foreach (var mb in behaviours.ToArray()) safe(() => destroyNow(mb));
            behaviours.Clear(); coroutines.Clear(); destroys.Clear();
            while (posted.TryDequeue(out _)) { }
            Time.reset();
            Input.reset();
            Resources.clearCache();
            PlayerPrefs.reload();
            quitRequested = false;
            Screen.fullScreen = true;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            lastFrameReal = clock.Elapsed.TotalSeconds;
        }

        static void advanceTime() {
            double now = clock.Elapsed.TotalSeconds;
            float dt = frameDelta;
            if (realTime) {
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double wait = lastFrameReal + 1.0 / fps - now;
                if (wait > 0) { Thread.Sleep(TimeSpan.FromSeconds(wait)); now = clock.Elapsed.TotalSeconds; }
                dt = (float)Math.Min(now - lastFrameReal, Time.maximumDeltaTime);
            } else if (frameSleepMilliseconds > 0) Thread.Sleep(frameSleepMilliseconds);
            lastFrameReal = now;
            Time.advance(dt);
        }

        static void safe(Action a) {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void register(MonoBehaviour mb) { behaviours.Add(mb); }

        static void startPending() {
            for (int guard = 0; guard < 100; guard++) {
                var todo = behaviours.Where(b => !b.started && b.isActiveAndEnabled).ToArray();
                if (todo.Length == 0) return;
                foreach (var mb in todo) {
                    if (mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    Lifecycle.send(mb, Lifecycle.Msg.Start);
                }
            }
        }

        internal static Coroutine startCoroutine(MonoBehaviour mb, System.Collections.IEnumerator routine, string methodName) {
            if (routine == null) return null;
            if (mb.destroyed || mb.go == null || !mb.go.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(mb, routine, methodName);
            mb.coroutines.Add(co);
            coroutines.Add(co);
            co.step(false);
            return co;
        }

        internal static void stopCoroutines(MonoBehaviour mb) {
            foreach (var c in mb.coroutines) c.stop();
            mb.coroutines.Clear();
        }

        static void runCoroutines(bool endOfFrame) {
            foreach (var co in coroutines.ToArray())
                if (co.ready(endOfFrame)) co.step(endOfFrame);
            coroutines.RemoveAll(c => c.done);
            foreach (var mb in behaviours) mb.coroutines.RemoveAll(c => c.done);
        }

        internal static void invoke(MonoBehaviour mb, string method, float delay, float repeat) {
            mb.invokes.Add(new Invocation { method = method, time = Time.time + delay, repeat = repeat });
        }

        static void runInvokes() {
            foreach (var mb in behaviours.ToArray()) {
                if (mb.invokes.Count == 0) continue;
                foreach (var inv in mb.invokes.ToArray()) {
                    if (Time.time < inv.time || mb.destroyed) continue;
                    if (inv.repeat < 0) mb.invokes.Remove(inv);
                    else inv.time += Math.Max(inv.repeat, 0.0001f);
                    Lifecycle.callByName(mb, inv.method, null);
                }
            }
        }

        internal static void scheduleDestroy(Object obj, float delay) {
            if (obj == null || obj.destroyPending) return;
            obj.destroyPending = delay <= 0;
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void runDestroys() {
            var due = destroys.Where(d => d.Value <= Time.time).ToList();
            destroys.RemoveAll(due.Contains);
            foreach (var d in due) safe(() => destroyNow(d.Key));
        }

        internal static void destroyNow(Object obj) {
            if (obj == null) return;
            if (obj is GameObject go) {
                bool wasActive = go.activeInHierarchy;
                var all = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
                if (wasActive) Lifecycle.deactivate(go);
                foreach (var g in all)
                    foreach (var mb in g.GetComponents<MonoBehaviour>())
                        if (mb.awoken) Lifecycle.send(mb, Lifecycle.Msg.OnDestroy);
                var parent = go.transform.parentT;
                if (parent != null) parent.children.Remove(go.transform);
                go.transform.parentT = null;
                foreach (var g in all) {
                    foreach (var c in g.components) { c.destroyed = true; if (c is MonoBehaviour mb) unregister(mb); }
                    g.destroyed = true;
                    GameObject.forget(g);
                }
                if (parent != null) Lifecycle.childrenChanged(parent);
            } else if (obj is Transform t) {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            } else if (obj is Component c) {
                if (c is MonoBehaviour mb) {
                    if (mb.enableCalled) { mb.enableCalled = false; Lifecycle.send(mb, Lifecycle.Msg.OnDisable); }
                    if (mb.awoken) Lifecycle.send(mb, Lifecycle.Msg.OnDestroy);
                    unregister(mb);
                }
                c.destroyed = true;
                c.go?.components.Remove(c);
            } else {
                if (obj is ScriptableObject) { Lifecycle.call(obj, "OnDisable"); Lifecycle.call(obj, "OnDestroy"); }
                obj.destroyed = true;
            }
        }

        static void unregister(MonoBehaviour mb) {
            stopCoroutines(mb);
            mb.invokes.Clear();
            behaviours.Remove(mb);
        }
    }
}
