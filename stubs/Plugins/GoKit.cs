// Stand-in for the GoKit tween classes (Go, AbstractGoTween, GoTween, GoTweenChain, GoTweenFlow and their configs);
// the project's GoKitTypes.cs has GoKit's enums. play() registers a tween with a hidden driver that advances it on game
// time: properties move linearly to their end values, onBegin fires when a tween starts, iterations -1 loops forever.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public abstract class AbstractGoTween
{
    internal int iterations = 1;
    internal float elapsed;
    internal int iteration;
    public int id;
    public float timeScale = 1f;
    public bool autoRemoveOnComplete = true;

    internal abstract float duration { get; }
    internal float totalDuration { get { return duration * Math.Max(1, iterations); } }
    internal abstract void goTo(float t);
    internal abstract void reset();

    public void play() { Go.add(this); }
    public void destroy() { Go.remove(this); }

    // Returns true when all iterations are done.
    internal bool update(float dt) {
        elapsed += dt * timeScale;
        if (duration <= 0 || iterations > 0 && elapsed >= totalDuration) { goTo(duration); return true; }
        int it = (int)(elapsed / duration);
        if (it != iteration) { goTo(duration); reset(); iteration = it; }
        goTo(elapsed - it * duration);
        return false;
    }
}

public class GoTween : AbstractGoTween
{
    readonly object target;
    readonly float tweenDuration;
    readonly GoTweenConfig config;
    List<Action<float>> setters;

    public GoTween(object target, float duration, GoTweenConfig config) {
        this.target = target; tweenDuration = duration; this.config = config;
    }

    internal override float duration { get { return tweenDuration; } }

    internal override void goTo(float t) {
        var o = target as UnityEngine.Object;
        if (!ReferenceEquals(o, null) && o == null) return;
        if (setters == null) {
            setters = config.properties.ConvertAll(p => p(target));
            config.onBeginAction?.Invoke(this);
        }
        float p = tweenDuration <= 0 ? 1f : Mathf.Clamp01(t / tweenDuration);
        foreach (var s in setters) s(p);
    }

    internal override void reset() { setters = null; }
}

public class GoTweenChain : AbstractGoTween
{
    readonly List<AbstractGoTween> items = new List<AbstractGoTween>();

    public GoTweenChain(GoTweenCollectionConfig config) { iterations = config.iterations; id = config.id; }

    public GoTweenChain append(AbstractGoTween tween) { items.Add(tween); return this; }

    internal override float duration { get { float d = 0; foreach (var i in items) d += i.totalDuration; return d; } }

    internal override void goTo(float t) {
        float start = 0;
        foreach (var i in items) {
            if (t < start) break;
            i.goTo(Math.Min(t - start, i.totalDuration));
            start += i.totalDuration;
        }
    }

    internal override void reset() { items.ForEach(i => i.reset()); }
}

public class GoTweenFlow : AbstractGoTween
{
    readonly List<KeyValuePair<float, AbstractGoTween>> items = new List<KeyValuePair<float, AbstractGoTween>>();

    public GoTweenFlow(GoTweenCollectionConfig config) { iterations = config.iterations; id = config.id; }

    public GoTweenFlow insert(float startTime, AbstractGoTween tween) {
        items.Add(new KeyValuePair<float, AbstractGoTween>(startTime, tween));
        return this;
    }

    internal override float duration { get { float d = 0; foreach (var i in items) d = Math.Max(d, i.Key + i.Value.totalDuration); return d; } }

    internal override void goTo(float t) {
        foreach (var i in items)
            if (t >= i.Key) i.Value.goTo(Math.Min(t - i.Key, i.Value.totalDuration));
    }

    internal override void reset() { items.ForEach(i => i.Value.reset()); }
}

public class GoTweenConfig
{
    // Each property reads its start value from the target and returns the setter for a progress of 0..1.
    internal readonly List<Func<object, Action<float>>> properties = new List<Func<object, Action<float>>>();
    internal Action<AbstractGoTween> onBeginAction;

    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) {
        properties.Add(o => {
            var tr = (Transform)o; var from = tr.localPosition; var to = isRelative ? from + endValue : endValue;
            return p => tr.localPosition = Vector3.Lerp(from, to, p);
        });
        return this;
    }

    public GoTweenConfig localRotation(Quaternion endValue, bool isRelative = false) {
        properties.Add(o => {
            var tr = (Transform)o; var from = tr.localRotation; var to = isRelative ? from * endValue : endValue;
            return p => tr.localRotation = Quaternion.Slerp(from, to, p);
        });
        return this;
    }

    public GoTweenConfig rotation(Quaternion endValue) {
        properties.Add(o => {
            var tr = (Transform)o; var from = tr.rotation;
            return p => tr.rotation = Quaternion.Slerp(from, endValue, p);
        });
        return this;
    }

    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) {
        properties.Add(o => {
            var tr = (Transform)o; var from = tr.localScale; var to = isRelative ? from + endValue : endValue;
            return p => tr.localScale = Vector3.Lerp(from, to, p);
        });
        return this;
    }

    // A float field or property of the target, looked up by name (public or not).
    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) {
        properties.Add(o => {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            var field = o.GetType().GetField(propertyName, all);
            var prop = field == null ? o.GetType().GetProperty(propertyName, all) : null;
            if (field == null && prop == null) return p => { };
            float from = Convert.ToSingle(field != null ? field.GetValue(o) : prop.GetValue(o));
            float to = isRelative ? from + endValue : endValue;
            return p => {
                float v = Mathf.Lerp(from, to, p);
                if (field != null) field.SetValue(o, v); else prop.SetValue(o, v);
            };
        });
        return this;
    }

    public GoTweenConfig onBegin(Action<AbstractGoTween> onBegin) { onBeginAction = onBegin; return this; }
}

public class GoTweenCollectionConfig
{
    internal int iterations = 1, id;
    public GoTweenCollectionConfig setIterations(int iterations) { this.iterations = iterations; return this; }
    public GoTweenCollectionConfig setId(int id) { this.id = id; return this; }
}

public static class Go
{
    static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
    static GoDriver driver;

    internal static void add(AbstractGoTween tween) {
        if (driver == null) {
            var go = new GameObject("~GoKit");
            driver = go.AddComponent<GoDriver>();
        }
        if (!tweens.Contains(tween)) tweens.Add(tween);
    }

    internal static void remove(AbstractGoTween tween) { tweens.Remove(tween); }
    internal static void clear() { tweens.Clear(); }

    internal static void update(float dt) {
        foreach (var t in tweens.ToArray())
            if (tweens.Contains(t) && t.update(dt)) tweens.Remove(t);
    }

    // The playing tweens with that id, or null if there is none.
    public static List<AbstractGoTween> tweensWithId(int id) {
        var list = tweens.FindAll(t => t.id == id);
        return list.Count == 0 ? null : list;
    }
}

internal class GoDriver : MonoBehaviour
{
    void Update() { Go.update(Time.deltaTime); }
    void OnDestroy() { Go.clear(); }
}

public static class GoKitTransformExtensions
{
    public static GoTween rotationTo(this Transform self, float duration, Quaternion endValue) {
        var tween = new GoTween(self, duration, new GoTweenConfig().rotation(endValue));
        tween.play();
        return tween;
    }
}
