// Stand-in for the LeanTween tween plug-in: moves, scales, rotates, fades and value tweens advanced each frame from Engine.Updated, with ease, delay, ping-pong, callbacks and cancel.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Only a subset of LeanTween's ease types is defined here; LeanTween's own enum also has cubic,
/// quart, expo, elastic and other types.
/// </summary>
public enum LeanTweenType { linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInSine, easeOutSine, easeInOutSine, easeInCirc, easeInBack, easeOutBack, easeOutBounce }

public class LTBezierPath
{
    internal Vector3[] pts;
    public LTBezierPath(Vector3[] pts) { this.pts = pts; }

    // Each segment is 4 points in the plug-in's order: start, end control, start control, end.
    internal Vector3 Point(float r)
    {
        // Each segment gets an equal share of the ratio whatever its length, so the speed jumps
        // between segments of different lengths; LeanTween's LTBezierPath spreads the ratio by
        // measured segment lengths instead.
        int n = Math.Max(1, pts.Length / 4);
        float u = Math.Clamp(r, 0f, 1f) * n;
        int s = Math.Min((int)u, n - 1);
        float t = u - s, m = 1f - t;
        Vector3 a = pts[s * 4], c2 = pts[s * 4 + 1], c1 = pts[s * 4 + 2], b = pts[s * 4 + 3];
        float wa = m * m * m, w1 = 3f * m * m * t, w2 = 3f * m * t * t, wb = t * t * t;
        return new Vector3(wa * a.x + w1 * c1.x + w2 * c2.x + wb * b.x, wa * a.y + w1 * c1.y + w2 * c2.y + wb * b.y, wa * a.z + w1 * c1.z + w2 * c2.z + wb * b.z);
    }
}

public class LTDescr
{
    /// <summary>
    /// A plain running count starting at 1 here; LeanTween's id packs a reuse counter with a pool
    /// index, so the numbers differ, though cancel(int) takes either.
    /// </summary>
    public int id;
    internal Object owner;
    internal GameObject go;
    internal float time;
    internal double delay, passed;
    internal bool started, dead, unscaled, forward = true, pingPong, completeOnRepeat;
    internal int legs = 1;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Func<Action<float>> init;
    internal Action<float> apply;
    internal Action onComplete;
    internal Action<object> onCompleteObj;
    internal object onCompleteParam;

    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
    public LTDescr setIgnoreTimeScale(bool useUnScaledTime) { unscaled = useUnScaledTime; return this; }
    public LTDescr setLoopPingPong() => setLoopPingPong(-1);
    public LTDescr setLoopPingPong(int loops) { pingPong = true; legs = loops > 0 ? loops * 2 : -1; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnComplete(Action<object> onComplete) { onCompleteObj = onComplete; return this; }
    public LTDescr setOnComplete(Action<object> onComplete, object onCompleteParam) { onCompleteObj = onComplete; this.onCompleteParam = onCompleteParam; return this; }
    public LTDescr setOnCompleteParam(object onCompleteParam) { this.onCompleteParam = onCompleteParam; return this; }
    public LTDescr setOnCompleteOnRepeat(bool isOn) { completeOnRepeat = isOn; return this; }

    void Apply() { apply?.Invoke(LeanTween.Ease(ease, (float)(forward ? passed / time : 1.0 - passed / time))); }
    void Complete() { onComplete?.Invoke(); onCompleteObj?.Invoke(onCompleteParam); }

    internal void Advance(float dt)
    {
        if (!started)
        {
            delay -= dt;
            if (delay > 0) return;
            started = true;
            apply = init?.Invoke();
            passed = -delay;
        }
        else passed += dt;
        if (time <= 0f) { passed = time = 1f; pingPong = false; }
        while (passed >= time && !dead)
        {
            if (legs > 0) legs--;
            if (!pingPong || legs == 0)
            {
                passed = time;
                Apply();
                LeanTween.Remove(this);
                Complete();
                return;
            }
            passed -= time;
            forward = !forward;
            if (completeOnRepeat) Complete();
        }
        if (!dead) Apply();
    }
}

public class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static int lastId;

    /// <summary>
    /// LeanTween advances its tweens from the Update of a hidden object it creates; here a static
    /// engine event does it, hooked up when this class is first used.
    /// </summary>
    static LeanTween() { Engine.Updated += Tick; }

    static void ResetState() { tweens.Clear(); lastId = 0; }

    static void Tick()
    {
        foreach (var t in tweens.ToArray())
        {
            if (t.dead) continue;
            if ((object)t.owner != null && t.owner == null) { Remove(t); continue; }
            // An exception from one tween is logged and only that tween is dropped, so the others
            // still run this frame; LeanTween's own update loop has no such catch.
            try { t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime); }
            catch (Exception e) { Remove(t); Engine.LogException(e); }
        }
    }

    internal static void Remove(LTDescr t) { t.dead = true; tweens.Remove(t); }

    static LTDescr Add(Object owner, GameObject go, float time, Func<Action<float>> init)
    {
        var t = new LTDescr { id = ++lastId, owner = owner, go = go, time = time, init = init };
        if ((object)owner != null && owner == null) t.dead = true; else tweens.Add(t);
        return t;
    }

    static LTDescr Add(GameObject go, float time, Func<Action<float>> init) => Add(go, go, time, init);

    static float L(float a, float b, float t) => a + (b - a) * t;
    static Vector3 L(Vector3 a, Vector3 b, float t) => new Vector3(L(a.x, b.x, t), L(a.y, b.y, t), L(a.z, b.z, t));
    static Color L(Color a, Color b, float t) => new Color(L(a.r, b.r, t), L(a.g, b.g, t), L(a.b, b.b, t), L(a.a, b.a, t));
    static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
    static Vector3 Set(Vector3 v, int i, float f) { if (i == 0) v.x = f; else if (i == 1) v.y = f; else v.z = f; return v; }
    static float Closest(float from, float to) { float d = (to - from) % 360f; if (d > 180f) d -= 360f; else if (d < -180f) d += 360f; return from + d; }
    static Vector3 Closest(Vector3 from, Vector3 to) => new Vector3(Closest(from.x, to.x), Closest(from.y, to.y), Closest(from.z, to.z));

    internal static float Ease(LeanTweenType e, float t)
    {
        const float s = 1.70158f;
        switch (e)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return t * (2f - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case LeanTweenType.easeInSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
            case LeanTweenType.easeOutSine: return MathF.Sin(t * MathF.PI / 2f);
            case LeanTweenType.easeInOutSine: return (1f - MathF.Cos(t * MathF.PI)) / 2f;
            case LeanTweenType.easeInCirc: return 1f - MathF.Sqrt(MathF.Max(0f, 1f - t * t));
            case LeanTweenType.easeInBack: return t * t * ((s + 1f) * t - s);
            case LeanTweenType.easeOutBack: { float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
            case LeanTweenType.easeOutBounce:
                if (t < 1f / 2.75f) return 7.5625f * t * t;
                if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
            default: return t;
        }
    }

    // Moves
    public static LTDescr move(GameObject gameObject, Vector3 to, float time) =>
        Add(gameObject, time, () => { var tr = gameObject.transform; var from = tr.position; return r => tr.position = L(from, to, r); });

    public static LTDescr move(GameObject gameObject, LTBezierPath to, float time) =>
        Add(gameObject, time, () => { var tr = gameObject.transform; return r => tr.position = to.Point(r); });

    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time) =>
        Add(rectTrans, GO(rectTrans), time, () => { var from = rectTrans.anchoredPosition3D; return r => rectTrans.anchoredPosition3D = L(from, to, r); });

    public static LTDescr moveY(GameObject gameObject, float to, float time) =>
        Add(gameObject, time, () => { var tr = gameObject.transform; float from = tr.position.y; return r => { var p = tr.position; p.y = L(from, to, r); tr.position = p; }; });

    public static LTDescr moveY(RectTransform rectTrans, float to, float time) =>
        Add(rectTrans, GO(rectTrans), time, () => { float from = rectTrans.anchoredPosition3D.y; return r => rectTrans.anchoredPosition3D = Set(rectTrans.anchoredPosition3D, 1, L(from, to, r)); });

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) =>
        Add(gameObject, time, () => { var tr = gameObject.transform; var from = tr.localPosition; return r => tr.localPosition = L(from, to, r); });

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) => MoveLocalAxis(gameObject, 0, to, time);
    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) => MoveLocalAxis(gameObject, 1, to, time);
    public static LTDescr moveLocalZ(GameObject gameObject, float to, float time) => MoveLocalAxis(gameObject, 2, to, time);

    static LTDescr MoveLocalAxis(GameObject go, int axis, float to, float time)
    {
        return Add(go, time, () =>
        {
            var tr = go.transform; float from = Get(tr.localPosition, axis);
            return r => { tr.localPosition = Set(tr.localPosition, axis, L(from, to, r)); };
        });
    }

    // Scales
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) =>
        Add(gameObject, time, () => { var tr = gameObject.transform; var from = tr.localScale; return r => tr.localScale = L(from, to, r); });

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) =>
        Add(rectTrans, GO(rectTrans), time, () => { var from = rectTrans.localScale; return r => rectTrans.localScale = L(from, to, r); });

    public static LTDescr scaleX(GameObject gameObject, float to, float time) => ScaleAxis(gameObject, 0, to, time);
    public static LTDescr scaleY(GameObject gameObject, float to, float time) => ScaleAxis(gameObject, 1, to, time);

    static LTDescr ScaleAxis(GameObject go, int axis, float to, float time)
    {
        return Add(go, time, () =>
        {
            var tr = go.transform; float from = Get(tr.localScale, axis);
            return r => { tr.localScale = Set(tr.localScale, axis, L(from, to, r)); };
        });
    }

    // Rotations (Euler angles take the shorter way round on each axis)
    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) =>
        Add(gameObject, time, () => { var tr = gameObject.transform; var from = tr.eulerAngles; var end = Closest(from, to); return r => tr.eulerAngles = L(from, end, r); });

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) =>
        Add(gameObject, time, () => { var tr = gameObject.transform; var from = tr.localEulerAngles; var end = Closest(from, to); return r => tr.localEulerAngles = L(from, end, r); });

    public static LTDescr rotateX(GameObject gameObject, float to, float time) => RotateAxis(gameObject, 0, to, time);
    public static LTDescr rotateY(GameObject gameObject, float to, float time) => RotateAxis(gameObject, 1, to, time);
    public static LTDescr rotateZ(GameObject gameObject, float to, float time) => RotateAxis(gameObject, 2, to, time);

    static LTDescr RotateAxis(GameObject go, int axis, float to, float time)
    {
        return Add(go, time, () =>
        {
            var tr = go.transform; float from = Get(tr.eulerAngles, axis), end = Closest(from, to);
            return r => { tr.eulerAngles = Set(tr.eulerAngles, axis, L(from, end, r)); };
        });
    }

    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        return Add(gameObject, time, () =>
        {
            var tr = gameObject.transform; var from = tr.localRotation;
            float len = MathF.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            return r =>
            {
                float h = add * r * MathF.PI / 360f, s = MathF.Sin(h) / len;
                tr.localRotation = from * new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(h));
            };
        });
    }

    // Fades and colours: sprite/renderer colours in the object and its children, else UI graphics, else a CanvasGroup
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        return Add(gameObject, time, () =>
        {
            var rs = gameObject.GetComponentsInChildren<Renderer>();
            if (rs.Length > 0) { float from = GetColor(rs[0]).a; return r => { foreach (var x in rs) if (x != null) { var c = GetColor(x); c.a = L(from, to, r); SetColor(x, c); } }; }
            var gs = gameObject.GetComponentsInChildren<Graphic>();
            if (gs.Length > 0) return FadeGraphics(gs, to);
            var cg = gameObject.GetComponent<CanvasGroup>();
            if (cg != null) { float from = cg.alpha; return r => cg.alpha = L(from, to, r); }
            return null;
        });
    }

    public static LTDescr alpha(RectTransform rectTrans, float to, float time) =>
        Add(rectTrans, GO(rectTrans), time, () => FadeGraphics(rectTrans.GetComponentsInChildren<Graphic>(), to));

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time) =>
        Add(canvasGroup, GO(canvasGroup), time, () => { float from = canvasGroup.alpha; return r => canvasGroup.alpha = L(from, to, r); });

    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        return Add(gameObject, time, () =>
        {
            var rs = gameObject.GetComponentsInChildren<Renderer>();
            if (rs.Length > 0) { var from = GetColor(rs[0]); return r => { foreach (var x in rs) if (x != null) SetColor(x, L(from, to, r)); }; }
            var gs = gameObject.GetComponentsInChildren<Graphic>();
            if (gs.Length > 0) { var from = gs[0].color; return r => { foreach (var g in gs) if (g != null) g.color = L(from, to, r); }; }
            return null;
        });
    }

    static Action<float> FadeGraphics(Graphic[] gs, float to)
    {
        if (gs.Length == 0) return null;
        float from = gs[0].color.a;
        return r => { foreach (var g in gs) if (g != null) { var c = g.color; c.a = L(from, to, r); g.color = c; } };
    }

    static Color GetColor(Renderer r) => r is SpriteRenderer sr ? sr.color : r.material.color;
    static void SetColor(Renderer r, Color c) { if (r is SpriteRenderer sr) sr.color = c; else r.material.color = c; }
    static GameObject GO(Component c) => (object)c == null ? null : c.gameObject;

    // Value callbacks
    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time) =>
        Add(gameObject, time, () => r => callOnUpdate(L(from, to, r)));

    public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time) =>
        Add(gameObject, time, () => r => callOnUpdate(L(from, to, r)));

    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time) =>
        Add(gameObject, time, () => r => callOnUpdate(L(from, to, r)));

    // Delayed calls: a tween that does nothing for its time, then completes
    public static LTDescr delayedCall(float delayTime, Action callback) => Add(null, null, delayTime, null).setOnComplete(callback);
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback) => Add(gameObject, delayTime, null).setOnComplete(callback);

    // Queries and cancelling
    public static bool isTweening(GameObject gameObject)
    {
        foreach (var t in tweens) if ((object)gameObject != null && ReferenceEquals(t.go, gameObject) && t.go != null) return true;
        return false;
    }

    public static void cancel(GameObject gameObject)
    {
        if ((object)gameObject == null) return;
        foreach (var t in tweens.ToArray()) if (ReferenceEquals(t.go, gameObject)) Remove(t);
    }

    public static void cancel(RectTransform rectTrans) { cancel(GO(rectTrans)); }

    public static void cancel(int uniqueId)
    {
        foreach (var t in tweens.ToArray()) if (t.id == uniqueId) Remove(t);
    }
}
