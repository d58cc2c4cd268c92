using UnityEngine;
using UnityEngine.EventSystems;

public class OverlayBehaviour : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public float alphaDuration = 0.35f;

    public bool shown { get; private set; }

    protected virtual void Awake()
    {
        // Starts hidden without a fade, so the overlay does not tween out when it loads.
        Hide(true);
    }

    public void Show(bool instant = false)
    {
        SetVisibility(1f, instant);
        shown = true;
    }

    public void Hide(bool instant = false)
    {
        SetVisibility(0f, instant);
        shown = false;
    }

    void SetVisibility(float alpha, bool instant)
    {
        // Without a CanvasGroup there is no alpha to drive, so Show activates the object and Hide
        // deactivates it.
        if(canvasGroup == null)
        {
            gameObject.SetActive(alpha > 0f);
            return;
        }
        if (instant)
            canvasGroup.alpha = alpha;
        else
            LeanTween.alphaCanvas(canvasGroup, alpha, alphaDuration).setEaseInOutQuad();
    }
}
