/*
 * One settings row made of a label, a value switcher and a hint. Set fills them and stores a load
 * delegate and an apply delegate. Load moves the switcher to the index that loadFunc returns, and
 * Apply passes the switcher's current index to applyFunc.
 */
using UnityEngine;
using UnityEngine.Events;

public class OptionItem : MonoBehaviour
{
    public delegate void ApplyOptionDelegate(int val);
    public delegate int LoadOptionDelegate();

    [Space(5)]
    public LocalizedText label;
    public Switcher switcher;
    [Space(5)]
    public OptionHint hint;
    LoadOptionDelegate m_loadFunc;
    ApplyOptionDelegate m_applyFunc;

    public void Set(string desc, string[] values, bool valuesAsLocKeys, int selected, string hintStr, UnityAction<int> onChange, LoadOptionDelegate loadFunc, ApplyOptionDelegate applyFunc)
    {
        label.key = desc;
        switcher.SetValues(values, selected, valuesAsLocKeys);

        // Listeners are added rather than replaced, so calling Set again keeps earlier onChange
        // handlers.
        if (onChange != null)
            switcher.onChanged.AddListener(onChange);

        hint.Set(hintStr);
        m_applyFunc = applyFunc;
        m_loadFunc = loadFunc;
    }

    public void SetSelected(int valueIndex)
    {
        switcher.SetSelected(valueIndex);
    }

    public void Apply()
    {
        if (m_applyFunc != null)
            m_applyFunc(switcher.index);
    }

    public void Load()
    {
        if (m_loadFunc != null)
            SetSelected(m_loadFunc());
    }

    public void Refresh()
    {
        switcher.Refresh();
    }
}
