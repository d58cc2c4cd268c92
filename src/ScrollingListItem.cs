using UnityEngine;

/// <summary>
/// One row of a ScrollingList. The list sets selected and calls OnSelected on the row it selects.
/// </summary>
public abstract class ScrollingListItem<TData> : MonoBehaviour
{
    public bool selected { get; internal set; }

    public virtual void OnSelected() { }

    public virtual void OnDeselected() { }

    public abstract void Set(TData data);
}
