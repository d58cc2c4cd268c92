using UnityEngine;

/// <summary>
/// One row of a ScrollingList. The list calls OnSelected and OnDeselected when selection moves.
/// </summary>
public abstract class ScrollingListItem<TData> : MonoBehaviour
{
    public bool selected { get; protected set; }

    public virtual void OnSelected() { }

    public virtual void OnDeselected() { }

    public abstract void Set(TData data);
}
