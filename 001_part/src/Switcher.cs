using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Steps through a list of values; onChanged receives the new index.
/// </summary>
public class Switcher : MonoBehaviour
{
    public UnityEvent<int> onChanged = new UnityEvent<int>();

    public int index { get; private set; }

    public void SetValues(string[] values, int selected, bool valuesAsLocKeys) { throw new NotImplementedException("#10"); }

    public void SetSelected(int valueIndex) { throw new NotImplementedException("#10"); }

    public void Refresh() { throw new NotImplementedException("#10"); }
}
