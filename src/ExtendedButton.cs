/*
 * Extends the UI Button with a locked flag that swaps its ColorBlock between the unlocked set in
 * m_colors and lockedColors, and tints the label from the matching label block. OnLock and
 * OnUnlock are virtual hooks that recolour on each change.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A Button that can stay locked (toggled on), with its own colours for the locked state and for
/// its label.
/// </summary>
public class ExtendedButton : Button
{
    public Text label;
    /// <summary> A press toggles locked before onClick runs. </summary>
    public bool autoLock;
    public ColorBlock lockedColors = ColorBlock.defaultColorBlock;
    public ColorBlock labelColors = ColorBlock.defaultColorBlock;
    public ColorBlock lockedLabelColors = ColorBlock.defaultColorBlock;

    /// <summary>
    /// The unlocked colours, copied from colors in Awake, because colors itself is overwritten
    /// while locked.
    /// </summary>
    ColorBlock m_colors;
    bool m_locked;
    public bool locked
    {
        get { return m_locked; }
        set
        {
            // Setting the same value returns early, so the hooks run only on a real change.
            if (m_locked == value)
                return;
            m_locked = value;
            if (m_locked)
                OnLock();
            else
                OnUnlock();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        m_colors = colors;
        UpdateColors();
    }

    public virtual void OnLock()
    {
        UpdateColors();
    }

    public virtual void OnUnlock()
    {
        UpdateColors();
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        // The toggle comes before base.OnSubmit, so onClick listeners already see the new locked
        // state.
        if (autoLock && isActiveAndEnabled)
            locked = !locked;
        base.OnSubmit(eventData);
    }

    public void SetText(string text)
    {
        if (label == null)
            return;
        label.text = text;
        UpdateColors();
    }

    public void SetCallback(UnityAction callback, bool keepPrevious)
    {
        if (!keepPrevious)
            onClick.RemoveAllListeners();
        onClick.AddListener(callback);
    }

    public void SetColors(ColorBlock button, ColorBlock label, ColorBlock lockedButton, ColorBlock lockedLabel)
    {
        m_colors = button;
        labelColors = label;
        lockedColors = lockedButton;
        lockedLabelColors = lockedLabel;
        UpdateColors();
    }

    void UpdateColors()
    {
        // Only normalColor of the label block is used; its other states have no effect.
        colors = m_locked ? lockedColors : m_colors;
        if (label != null)
            label.color = (m_locked ? lockedLabelColors : labelColors).normalColor;
    }
}
