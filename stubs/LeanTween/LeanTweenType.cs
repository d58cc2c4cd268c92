// Stand-in for LeanTween: the easing curves the callers use.
public enum LeanTweenType
{
    linear,
    easeInOutQuad,
    easeInSine,
    easeOutSine,
}
