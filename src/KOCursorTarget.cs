using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Something a KOCursor can rest on. parent scopes focus: a cursor moves among the targets whose
/// parent is its own parent. allowed limits which player may use it; until it is set, every player
/// may.
/// </summary>
public class KOCursorTarget : MonoBehaviour
{
    internal static readonly List<KOCursorTarget> enabledTargets = new List<KOCursorTarget>();

    bool m_constrained;
    InputSource m_allowed;

    public KOCursor cursor { get; protected set; }
    public KOCursorTarget parent { get; set; }
    public bool focusable { get; set; } = true;
    public InputSource allowed
    {
        get { return m_allowed; }
        set { m_allowed = value; m_constrained = true; }
    }

    void OnEnable() { enabledTargets.Add(this); }

    void OnDisable() { enabledTargets.Remove(this); }

    protected virtual void Start() { }

    /// <summary> A KOCursor selects with its own event data, which names it. </summary>
    public virtual void OnSelect(BaseEventData eventData)
    {
        if (eventData is KOCursor.EventData data)
            cursor = data.cursor;
    }

    /// <summary> A target keeps its cursor while that cursor is scoped to it. </summary>
    public virtual void OnDeselect(BaseEventData eventData)
    {
        if (cursor == null || cursor.parent != this)
            cursor = null;
    }

    public bool IsAllowed(InputSource player)
    {
        return !m_constrained || player == m_allowed;
    }
}
