using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Steps through a list of values shown in valueLabel; onChanged receives the new index when a
/// user steps (Step), not when a caller sets it.
/// </summary>
public class Switcher : MonoBehaviour
{
    public LocalizedText valueLabel;
    public UnityEvent<int> onChanged = new UnityEvent<int>();

    string[] m_values = new string[0];
    bool m_asLocKeys;

    public int index { get; private set; }

    public void SetValues(string[] values, int selected, bool valuesAsLocKeys)
    {
        m_values = values;
        m_asLocKeys = valuesAsLocKeys;
        SetSelected(selected);
    }

    public void SetSelected(int valueIndex)
    {
        index = Mathf.Clamp(valueIndex, 0, Mathf.Max(m_values.Length - 1, 0));
        Refresh();
    }

    /// <summary> Moves by delta, wrapping at both ends, as the arrow buttons do. </summary>
    public void Step(int delta)
    {
        if (m_values.Length == 0)
            return;
        index = ((index + delta) % m_values.Length + m_values.Length) % m_values.Length;
        Refresh();
        onChanged.Invoke(index);
    }

    /// <summary> Shows the selected value again, for example after a language change. </summary>
    public void Refresh()
    {
        if (valueLabel == null || m_values.Length == 0)
            return;
        if (m_asLocKeys)
            valueLabel.key = m_values[index];
        else
            valueLabel.text = m_values[index];
    }
}
