// Stand-in for LeanTween: canvas alpha tweens and delayed calls, advanced by the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static LeanTweenRunner runner;

    static LTDescr Add(LTDescr tween)
    {
        if (runner == null)
            runner = new GameObject("~LeanTween").AddComponent<LeanTweenRunner>();
        tweens.Add(tween);
        return tween;
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        return Add(new LTDescr
        {
            gameObject = canvasGroup.gameObject, to = to, time = time,
            getter = () => canvasGroup.alpha,
            setter = a => { if (canvasGroup != null) canvasGroup.alpha = a; },
        });
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Add(new LTDescr { time = delayTime, onComplete = callback });
    }

    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr tween in tweens)
            if (ReferenceEquals(tween.gameObject, gameObject)) tween.cancelled = true;
        tweens.RemoveAll(t => t.cancelled);
    }

    /// <summary>
    /// Steps the tweens that exist now (one added by a callback starts at the next frame); a tween whose object
    /// was destroyed is dropped without its callbacks.
    /// </summary>
    internal static void Advance(float dt)
    {
        foreach (LTDescr tween in tweens.ToArray())
        {
            if (!ReferenceEquals(tween.gameObject, null) && tween.gameObject == null) tween.cancelled = true;
            if (tween.cancelled)
            {
                tweens.Remove(tween);
                continue;
            }
            if (!tween.Step(dt)) continue;
            tweens.Remove(tween);
            tween.onComplete?.Invoke();
        }
    }
}
