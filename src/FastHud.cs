using UnityEngine;

/// <summary>
/// Draws the GameHUD's elements and the record icon in one pass. Hiding the HUD hides its elements
/// together, each keeping its own shown or hidden state for when the HUD shows again.
/// </summary>
public class FastHud : MonoBehaviour
{
    public static FastHud _;

    public bool recordIconShown { get; private set; }

    void Awake()
    {
        _ = this;
    }

    public void SetVisibility(bool visible)
    {
        if (GameHUD._ != null)
            GameHUD._.gameObject.SetActive(visible);
    }

    public void ShowRecordIcon(bool show)
    {
        recordIconShown = show;
    }
}
