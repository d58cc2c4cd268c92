using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One player's menu cursor. It rests on a target and moves, with the direction actions of its
/// input, to the nearest target in that direction among those in its parent's scope; it glides
/// there over moveTime, and is moving meanwhile.
/// </summary>
public class KOCursor : MonoBehaviour
{
    public class EventData : BaseEventData
    {
        public KOCursor cursor;
    }

    public InputSource player;
    public float moveTime = 0.1f;

    KOCursorTarget m_parent;
    Vector3 m_from;
    float m_moved;

    public KOCursorTarget target { get; private set; }
    public bool moving { get; private set; }
    public MenuInput input { get; set; }

    /// <summary>
    /// Entering a scope moves the cursor onto its first target; leaving it moves the cursor back
    /// to the target that held the scope.
    /// </summary>
    public KOCursorTarget parent
    {
        get { return m_parent; }
        set
        {
            KOCursorTarget old = m_parent;
            m_parent = value;
            if (target != null && target.parent == value)
                return;
            if (value == null)
            {
                if (old != null)
                    Select(old);
                return;
            }
            foreach (KOCursorTarget t in KOCursorTarget.enabledTargets)
                if (InScope(t))
                {
                    Select(t);
                    return;
                }
        }
    }

    public void Select(KOCursorTarget newTarget)
    {
        var data = new EventData { cursor = this };
        if (target != null)
            target.OnDeselect(data);
        target = newTarget;
        if (target == null)
            return;
        m_from = transform.position;
        m_moved = 0f;
        moving = true;
        target.OnSelect(data);
    }

    void Update()
    {
        if (!moving || target == null)
            return;
        m_moved += Time.deltaTime;
        moving = m_moved < moveTime;
        transform.position = Vector3.Lerp(m_from, target.transform.position, moving ? m_moved / moveTime : 1f);
    }

    bool InScope(KOCursorTarget t)
    {
        return t != target && t.parent == m_parent && t.focusable && t.isActiveAndEnabled && t.IsAllowed(player);
    }

    public void ProcessMovementInput()
    {
        if (input == null || target == null)
            return;
        Vector3 dir = input.CheckPressed(InputActions.Up) ? Vector3.up
            : input.CheckPressed(InputActions.Down) ? -Vector3.up
            : input.CheckPressed(InputActions.Right) ? Vector3.right
            : input.CheckPressed(InputActions.Left) ? -Vector3.right : Vector3.zero;
        if (dir == Vector3.zero)
            return;
        KOCursorTarget best = null;
        float bestDist = float.MaxValue;
        foreach (KOCursorTarget t in KOCursorTarget.enabledTargets)
        {
            Vector3 d = t.transform.position - target.transform.position;
            if (InScope(t) && Vector3.Dot(d, dir) > 0f && d.sqrMagnitude < bestDist)
            {
                best = t;
                bestDist = d.sqrMagnitude;
            }
        }
        if (best != null)
            Select(best);
    }

    /// <summary> Submits the target the cursor rests on. </summary>
    public void Submit()
    {
        if (target != null && target.GetComponent<ISubmitHandler>() is ISubmitHandler handler)
            handler.OnSubmit(new EventData { cursor = this });
    }
}
