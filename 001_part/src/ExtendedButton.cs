using System;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A Button that can stay locked (toggled on), with its own colours for the locked state and for
/// its label.
/// </summary>
public class ExtendedButton : Button
{
    public Text label;
    public bool autoLock;
    public ColorBlock lockedColors = ColorBlock.defaultColorBlock;
    public ColorBlock labelColors = ColorBlock.defaultColorBlock;
    public ColorBlock lockedLabelColors = ColorBlock.defaultColorBlock;

    bool m_locked;
    public bool locked
    {
        get { return m_locked; }
        set { throw new NotImplementedException("#10"); }
    }

    protected override void Awake() { throw new NotImplementedException("#10"); }

    public virtual void OnUnlock() { throw new NotImplementedException("#10"); }

    public void SetText(string text) { throw new NotImplementedException("#10"); }

    public void SetCallback(UnityAction callback, bool keepPrevious) { throw new NotImplementedException("#10"); }

    public void SetColors(ColorBlock button, ColorBlock label, ColorBlock lockedButton, ColorBlock lockedLabel) { throw new NotImplementedException("#10"); }
}
