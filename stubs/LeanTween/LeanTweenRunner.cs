// Stand-in for LeanTween: the hidden component whose Update advances every tween by the frame's time.
using UnityEngine;

internal class LeanTweenRunner : MonoBehaviour
{
    void Update()
    {
        LeanTween.Advance(Time.deltaTime);
    }
}
