using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Something a KOCursor can rest on. parent scopes focus; allowed limits which player may use it.
/// </summary>
public class KOCursorTarget : MonoBehaviour
{
    public KOCursor cursor { get; protected set; }
    public KOCursorTarget parent { get; set; }
    public bool focusable { get; set; } = true;
    public InputSource allowed { get; set; }

    protected virtual void Start() { }

    public virtual void OnSelect(BaseEventData eventData) { throw new NotImplementedException("#10"); }

    public virtual void OnDeselect(BaseEventData eventData) { throw new NotImplementedException("#10"); }

    public bool IsAllowed(InputSource player) { throw new NotImplementedException("#10"); }
}
