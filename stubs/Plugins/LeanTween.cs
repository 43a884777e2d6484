// Stand-in for the LeanTween tweening asset (LeanTween, LTDescr, LeanTweenType). Tweens run on game time from a hidden
// driver component: after delay + time seconds the final value is applied and onComplete is called. Easing is linear.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
    easeOutQuad, easeInOutQuad, easeOutBounce, easeSpring
}

public class LTDescr
{
    internal float delay, time, passed;
    internal UnityEngine.Object target;
    internal Func<Action<float>> begin;
    internal Action<float> apply;
    internal Action onComplete;
    internal LeanTweenType ease;

    public int id { get; internal set; }

    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static int lastId;
    static LeanTweenDriver driver;

    // begin() runs when the delay has passed; it reads the start value and returns the setter for a progress of 0..1.
    static LTDescr add(UnityEngine.Object target, float time, Func<Action<float>> begin) {
        if (driver == null) {
            var go = new GameObject("~LeanTween");
            driver = go.AddComponent<LeanTweenDriver>();
        }
        var d = new LTDescr { id = ++lastId, target = target, time = time, begin = begin };
        tweens.Add(d);
        return d;
    }

    internal static void update(float dt) {
        foreach (var d in tweens.ToArray()) {
            if (!tweens.Contains(d)) continue;
            if (d.target == null) { tweens.Remove(d); continue; }
            d.passed += dt;
            if (d.passed < d.delay) continue;
            if (d.apply == null) d.apply = d.begin();
            float t = d.time <= 0 ? 1f : Mathf.Clamp01((d.passed - d.delay) / d.time);
            d.apply(t);
            if (t < 1f) continue;
            tweens.Remove(d);
            d.onComplete?.Invoke();
        }
    }

    public static void cancel(int uniqueId) { tweens.RemoveAll(d => d.id == uniqueId); }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) {
        var tr = gameObject.transform;
        return add(gameObject, time, () => { var from = tr.localScale; return t => tr.localScale = Vector3.Lerp(from, to, t); });
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) {
        var tr = gameObject.transform;
        return add(gameObject, time, () => { var from = tr.position; return t => tr.position = Vector3.Lerp(from, to, t); });
    }

    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time) {
        return add(rectTrans, time, () => { var from = rectTrans.anchoredPosition3D; return t => rectTrans.anchoredPosition3D = Vector3.Lerp(from, to, t); });
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) {
        var tr = gameObject.transform;
        return add(gameObject, time, () => { var from = tr.localPosition; return t => tr.localPosition = Vector3.Lerp(from, to, t); });
    }

    public static LTDescr moveY(GameObject gameObject, float to, float time) {
        var tr = gameObject.transform;
        return add(gameObject, time, () => {
            float from = tr.position.y;
            return t => { var p = tr.position; p.y = Mathf.Lerp(from, to, t); tr.position = p; };
        });
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time) {
        return add(gameObject, time, () => t => callOnUpdate(Mathf.Lerp(from, to, t)));
    }

    // The alpha of the renderer's material colour.
    public static LTDescr alpha(GameObject gameObject, float to, float time) {
        return add(gameObject, time, () => {
            var r = gameObject.GetComponent<Renderer>();
            if (r == null || r.material == null) return t => { };
            float from = r.material.color.a;
            return t => { var c = r.material.color; c.a = Mathf.Lerp(from, to, t); r.material.color = c; };
        });
    }

    // The alpha of the UI graphics (Image, Text...) on the RectTransform and its children.
    public static LTDescr alpha(RectTransform rectTrans, float to, float time) {
        return add(rectTrans, time, () => {
            var graphics = rectTrans.GetComponentsInChildren<Graphic>();
            var from = Array.ConvertAll(graphics, g => g.color.a);
            return t => {
                for (int i = 0; i < graphics.Length; i++) {
                    if (graphics[i] == null) continue;
                    var c = graphics[i].color; c.a = Mathf.Lerp(from[i], to, t); graphics[i].color = c;
                }
            };
        });
    }
}

internal class LeanTweenDriver : MonoBehaviour
{
    void Update() { LeanTween.update(Time.deltaTime); }
}
