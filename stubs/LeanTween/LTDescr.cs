// Stand-in for LeanTween: one running tween or delayed call, configured by chained calls.
using System;
using UnityEngine;

public class LTDescr
{
    public GameObject gameObject;
    /// <summary>
    /// From and to are single floats here, unlike LeanTween, whose LTDescr keeps them as Vector3.
    /// </summary>
    internal float time, passed, from, to;
    internal Func<float> getter;
    internal Action<float> setter;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action onStart, onComplete;
    internal bool started, cancelled;

    public LTDescr setEaseInOutQuad() => setEase(LeanTweenType.easeInOutQuad);

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }

    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    public LTDescr setOnStart(Action onStart) { this.onStart = onStart; return this; }

    /// <summary>Advances by dt; the start value is read on the first step. True once finished.</summary>
    internal bool Step(float dt)
    {
        if (!started)
        {
            started = true;
            if (getter != null) from = getter();
            onStart?.Invoke();
        }
        passed += dt;
        float t = time > 0f ? Math.Min(passed / time, 1f) : 1f;
        setter?.Invoke(t >= 1f ? to : from + (to - from) * Ease(t));
        return t >= 1f;
    }

    float Ease(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case LeanTweenType.easeInSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
            case LeanTweenType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            default: return t;
        }
    }
}
