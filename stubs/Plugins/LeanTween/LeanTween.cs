// Stand-in for LeanTween: tweens really run. Once a tween exists, LeanTween ticks all of them at the
// start of every engine frame by Time.deltaTime (Time.unscaledDeltaTime with setIgnoreTimeScale):
// after its delay a tween takes its start value from the target, calls onStart, then each frame
// applies the eased value to the target (position, scale, colour, alpha) and calls onUpdate; at the
// end of its last loop it calls onComplete and is gone. A tween whose target object is destroyed is
// dropped without callbacks. Engine.Reset drops every tween.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class LeanTween
{
    /// <summary>
    /// The list grows without limit; LeanTween keeps a fixed pool of tween slots, sized by
    /// LeanTween.init, and reports an error when they run out.
    /// </summary>
    static readonly List<LTDescr> s_Tweens = new List<LTDescr>();
    static int s_NextId = 1;
    static bool s_Hooked;

    static LeanTween()
    {
        Engine.ResetHooks += () => { s_Tweens.Clear(); s_Hooked = false; };
    }

    public static LTDescr value(float from, float to, float time) { return Add(new LTDescr(null, time) { from = new Vector3(from, 0f, 0f), to = new Vector3(to, 0f, 0f), hasFrom = true }); }
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Add(new LTDescr(gameObject, time) { from = new Vector3(from, 0f, 0f), to = new Vector3(to, 0f, 0f), hasFrom = true });
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Add(new LTDescr(gameObject, time) { to = to, read = () => t.position, write = v => t.position = v });
    }
    public static LTDescr move(GameObject gameObject, Transform to, float time)
    {
        var t = gameObject.transform;
        var d = new LTDescr(gameObject, time) { read = () => t.position, write = v => t.position = v };
        d.target = () => to != null ? to.position : d.to;
        return Add(d);
    }
    public static LTDescr moveX(RectTransform rectTrans, float to, float time)
    {
        return Add(new LTDescr(rectTrans.gameObject, time)
        {
            to = new Vector3(to, 0f, 0f),
            read = () => new Vector3(rectTrans.anchoredPosition.x, 0f, 0f),
            write = v => rectTrans.anchoredPosition = new Vector2(v.x, rectTrans.anchoredPosition.y)
        });
    }
    public static LTDescr moveY(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(new LTDescr(gameObject, time)
        {
            to = new Vector3(to, 0f, 0f),
            read = () => new Vector3(t.position.y, 0f, 0f),
            write = v => t.position = new Vector3(t.position.x, v.x, t.position.z)
        });
    }
    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Add(new LTDescr(gameObject, time) { to = to, read = () => t.localPosition, write = v => t.localPosition = v });
    }
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(new LTDescr(gameObject, time)
        {
            to = new Vector3(to, 0f, 0f),
            read = () => new Vector3(t.localPosition.x, 0f, 0f),
            write = v => t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z)
        });
    }
    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(new LTDescr(gameObject, time)
        {
            to = new Vector3(to, 0f, 0f),
            read = () => new Vector3(t.localPosition.y, 0f, 0f),
            write = v => t.localPosition = new Vector3(t.localPosition.x, v.x, t.localPosition.z)
        });
    }
    // Moves along a Catmull-Rom spline through to[1..n-2]; the first and last points only shape the ends.
    public static LTDescr moveSpline(GameObject gameObject, Vector3[] to, float time)
    {
        var t = gameObject.transform;
        // The ratio is spread evenly over the segments, so speed changes with segment length;
        // LeanTween's LTSpline by default moves at constant speed along the curve.
        var spline = new LTSpline(to);
        return Add(new LTDescr(gameObject, time) { to = Vector3.one, read = () => Vector3.zero, write = v => t.position = spline.point(v.x) });
    }
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Add(new LTDescr(gameObject, time) { to = to, read = () => t.localScale, write = v => t.localScale = v });
    }
    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) { return scale(rectTrans.gameObject, to, time); }
    public static LTDescr color(RectTransform rectTrans, Color to, float time)
    {
        var graphic = rectTrans.GetComponent<Graphic>();
        return Add(new LTDescr(rectTrans.gameObject, time)
        {
            to = new Vector3(1f, 0f, 0f),
            read = () => Vector3.zero,
            prepare = d =>
            {
                var start = graphic != null ? graphic.color : Color.white;
                d.write = v => { if (graphic != null) graphic.color = Color.LerpUnclamped(start, to, v.x); };
            }
        });
    }
    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        return Add(new LTDescr(canvasGroup.gameObject, time)
        {
            to = new Vector3(to, 0f, 0f),
            read = () => new Vector3(canvasGroup.alpha, 0f, 0f),
            write = v => canvasGroup.alpha = v.x
        });
    }
    public static LTDescr textAlpha(RectTransform rectTransform, float to, float time)
    {
        var text = rectTransform.GetComponent<Text>();
        return Add(new LTDescr(rectTransform.gameObject, time)
        {
            to = new Vector3(to, 0f, 0f),
            read = () => new Vector3(text != null ? text.color.a : 1f, 0f, 0f),
            write = v => { if (text != null) { var c = text.color; c.a = v.x; text.color = c; } }
        });
    }

    public static void cancel(int uniqueId)
    {
        var d = Find(uniqueId);
        if (d != null) d.removed = true;
    }

    public static bool isTweening(int uniqueId) { return Find(uniqueId) != null; }

    static LTDescr Find(int id)
    {
        foreach (var d in s_Tweens) if (d.id == id && !d.removed) return d;
        return null;
    }

    static LTDescr Add(LTDescr d)
    {
        d.id = s_NextId++;
        s_Tweens.Add(d);
        // Tweens are stepped from the engine's frame-start event, hooked by the first tween and
        // unhooked only by Engine reset; LeanTween steps them from the Update of a hidden
        // GameObject it creates.
        if (!s_Hooked) { Engine.FrameStarted += Tick; s_Hooked = true; }
        return d;
    }

    static void Tick()
    {
        foreach (var d in s_Tweens.ToArray())
        {
            if (d.removed) continue;
            if (d.hasTarget && d.gameObject == null) { d.removed = true; continue; }
            if (d.paused) continue;
            try { d.Step(d.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime); }
            catch (Exception e) { Debug.LogException(e); }
        }
        s_Tweens.RemoveAll(d => d.removed);
    }
}

public enum LeanTweenType
{
    linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeOutQuart,
    easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo, easeOutBounce, easeOutBack, punch, easeShake
}

public class LTDescrOptional
{
    public Action onComplete;
}

public class LTDescr
{
    public int id;
    public LTDescrOptional optional = new LTDescrOptional();
    internal readonly bool hasTarget;
    internal readonly GameObject gameObject;
    internal Vector3 from, to;
    internal bool hasFrom, removed, paused, ignoreTimeScale;
    internal Func<Vector3> read, target;
    internal Action<Vector3> write;
    internal Action<LTDescr> prepare;
    float m_Time, m_Delay, m_Elapsed;
    bool m_Started, m_Backwards;
    int m_Loops = 1;
    bool m_PingPong;
    LeanTweenType m_Ease = LeanTweenType.linear;
    Action<float> m_OnUpdate;
    Action m_OnStart;

    internal LTDescr(GameObject gameObject, float time)
    {
        hasTarget = gameObject != null;
        this.gameObject = gameObject;
        m_Time = time;
    }

    public LTDescr setEase(LeanTweenType easeType) { m_Ease = easeType; return this; }
    public LTDescr setEaseLinear() { return setEase(LeanTweenType.linear); }
    public LTDescr setEaseInQuad() { return setEase(LeanTweenType.easeInQuad); }
    public LTDescr setEaseOutQuad() { return setEase(LeanTweenType.easeOutQuad); }
    public LTDescr setEaseInCubic() { return setEase(LeanTweenType.easeInCubic); }
    public LTDescr setEaseOutCubic() { return setEase(LeanTweenType.easeOutCubic); }
    public LTDescr setEaseOutQuart() { return setEase(LeanTweenType.easeOutQuart); }
    public LTDescr setEaseOutSine() { return setEase(LeanTweenType.easeOutSine); }
    public LTDescr setEaseInOutSine() { return setEase(LeanTweenType.easeInOutSine); }
    public LTDescr setEaseInExpo() { return setEase(LeanTweenType.easeInExpo); }
    public LTDescr setEaseOutBounce() { return setEase(LeanTweenType.easeOutBounce); }
    public LTDescr setEaseOutBack() { return setEase(LeanTweenType.easeOutBack); }
    public LTDescr setEasePunch() { return setEase(LeanTweenType.punch); }
    public LTDescr setEaseShake() { return setEase(LeanTweenType.easeShake); }

    public LTDescr setDelay(float delay) { m_Delay = delay; return this; }
    public LTDescr setTime(float time) { m_Time = time; return this; }
    public LTDescr setIgnoreTimeScale(bool useUnScaledTime) { ignoreTimeScale = useUnScaledTime; return this; }
    // Ping-pong: each leg (there or back) counts as one loop; no count (or <= 0) loops until cancelled.
    public LTDescr setLoopPingPong() { return setLoopPingPong(-1); }
    public LTDescr setLoopPingPong(int loops) { m_PingPong = true; m_Loops = loops > 0 ? loops : -1; return this; }
    // Plays the tween `repeat` times in all, from the start each time; <= 0 repeats until cancelled.
    public LTDescr setRepeat(int repeat) { m_PingPong = false; m_Loops = repeat > 0 ? repeat : -1; return this; }

    public LTDescr setOnStart(Action onStart) { m_OnStart = onStart; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { m_OnUpdate = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { optional.onComplete = onComplete; return this; }

    public LTDescr pause() { paused = true; return this; }
    public LTDescr resume() { paused = false; return this; }

    internal void Step(float dt)
    {
        m_Elapsed += dt;
        if (!m_Started)
        {
            if (m_Elapsed < m_Delay) return;
            m_Elapsed -= m_Delay;
            m_Started = true;
            if (!hasFrom && read != null) from = read();
            prepare?.Invoke(this);
            m_OnStart?.Invoke();
            if (removed) return;
        }
        while (m_Time <= 0f || m_Elapsed >= m_Time)
        {
            if (m_Loops == 1)
            {
                Apply(1f);
                removed = true;
                optional.onComplete?.Invoke();
                return;
            }
            if (m_Loops > 1) m_Loops--;
            m_Elapsed = m_Time > 0f ? m_Elapsed - m_Time : 0f;
            if (m_PingPong) m_Backwards = !m_Backwards;
            if (m_Time <= 0f) break;
        }
        Apply(m_Time > 0f ? m_Elapsed / m_Time : 1f);
    }

    void Apply(float ratio)
    {
        float eased = LTEase.Evaluate(m_Ease, m_Backwards ? 1f - ratio : ratio);
        if (target != null) to = target();
        var value = from + (to - from) * eased;
        write?.Invoke(value);
        m_OnUpdate?.Invoke(write == null ? value.x : eased);
    }
}

// Easing curves: ratio 0..1 in, eased fraction of the way from start to end out (punch and shake
// swing out towards the end value and come back to the start).
static class LTEase
{
    public static float Evaluate(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return t * (2f - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: { float u = t - 1f; return u * u * u + 1f; }
            case LeanTweenType.easeOutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI * 0.5f);
            case LeanTweenType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
            case LeanTweenType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case LeanTweenType.easeInOutExpo:
                if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                return t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * t + 10f);
            case LeanTweenType.easeOutBounce: return Bounce(t);
            case LeanTweenType.easeOutBack: { const float s = 1.70158f; float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
            // Punch and shake are fixed sine formulas here; LeanTween evaluates them from its own
            // punch and shake animation curves, so the shape of the swing differs.
            case LeanTweenType.punch: return Mathf.Sin(t * Mathf.PI * 4.5f) * (1f - t) * (1f - t);
            case LeanTweenType.easeShake: return Mathf.Sin(t * Mathf.PI * 2f);
            default: return t;
        }
    }

    static float Bounce(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1f / d) return n * t * t;
        if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }
}
