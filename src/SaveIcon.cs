/*
 * Spinning save indicator shared through a singleton and shown with a reference count. Each Show
 * adds one and each Hide removes one. The first Show fades the icon in and starts its animations;
 * it fades out, stops them and deactivates only when the count falls to zero. The static calls do
 * nothing when no instance exists.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class SaveIcon : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public AnimatedImage spinningBall;
    public SpinningCircle spinningCircle;

    const float fadeDuration = 0.3f;
    int showCounter;

    public static SaveIcon _
    {
        get; private set;
    }

    void Awake()
    {
        if (_ != null)
        {
            Destroy(gameObject);
            return;
        }
        _ = this;
        canvasGroup.alpha = 0f;
        showCounter = 0;
    }

    public static void Hide()
    {
        if (_ == null)
            return;
        _._Hide();
    }

    public void _Hide()
    {
        // While the object is inactive the call returns before decrementing, so the count is left
        // as it was.
        if (!isActiveAndEnabled)
            return;

        if (canvasGroup == null)
            canvasGroup = GetComponent<CanvasGroup>();
        showCounter--;
        if (showCounter <= 0)
            LeanTween.alphaCanvas(canvasGroup, 0f, fadeDuration).setEase(LeanTweenType.easeInSine).setOnComplete(() => { spinningBall.Stop(); spinningCircle.Stop(false); gameObject.SetActive(false); });
    }

    public static void Show()
    {
        if (_ == null)
            return;
        _._Show();
    }

    public void _Show()
    {
        if (canvasGroup == null)
            canvasGroup = GetComponent<CanvasGroup>();
        // Only the first Show fades in and activates the object, replacing a fade-out still running.
        // Later calls just raise the count.
        if (showCounter <= 0)
        {
            LeanTween.cancel(gameObject);
            LeanTween.alphaCanvas(canvasGroup, 1f, fadeDuration).setEase(LeanTweenType.easeOutSine).setOnStart(() => { spinningBall.Play(); spinningCircle.Play(); gameObject.SetActive(true); });
        }
        showCounter++;
    }

    public static void Show(float duration)
    {
        if (_ == null)
            return;
        // The sign is ignored and the fade time is added, so -2 s hides after 2.3 s.
        duration = Mathf.Abs(duration) + fadeDuration;
        Show();
        LeanTween.delayedCall(duration, delegate() { Hide(); });
    }

    public void OnDestroy()
    {
        // Stops pending fades so their callbacks do not run against a destroyed object.
        LeanTween.cancel(gameObject);
    }
}
