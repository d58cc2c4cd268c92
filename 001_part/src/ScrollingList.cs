using System;
using UnityEngine;

/// <summary>
/// A list of TItem rows, one per TData entry, with one selected row.
/// </summary>
public class ScrollingList<TItem, TData> : MonoBehaviour where TItem : ScrollingListItem<TData>
{
    public void Init(TData[] data, int selected) { throw new NotImplementedException("#9"); }

    public virtual void Clear(bool immediate = false) { throw new NotImplementedException("#9"); }
}
