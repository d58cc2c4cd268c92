using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of TItem rows, one per TData entry, with one selected row.
/// </summary>
public class ScrollingList<TItem, TData> : MonoBehaviour where TItem : ScrollingListItem<TData>
{
    /// <summary>
    /// The row view copied for each entry; it carries a TItem.
    /// </summary>
    public GameObject itemPrefab;

    protected List<TItem> items = new List<TItem>();

    public void Init(TData[] data, int selected)
    {
        for (int i = 0; i < data.Length; ++i)
        {
            GameObject view = Instantiate(itemPrefab);
            view.transform.SetParent(transform, false);
            view.SetActive(true);
            TItem item = view.GetComponent<TItem>();
            item.selected = i == selected;
            item.Set(data[i]);
            if (item.selected)
                item.OnSelected();
            items.Add(item);
        }
    }

    public virtual void Clear(bool immediate = false)
    {
        foreach (TItem item in items)
        {
            if (item == null)
                continue;
            if (immediate)
                DestroyImmediate(item.gameObject);
            else
                Destroy(item.gameObject);
        }
        items.Clear();
    }
}
