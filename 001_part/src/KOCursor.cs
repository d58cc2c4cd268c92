using System;
using UnityEngine;

/// <summary>
/// One player's menu cursor.
/// </summary>
public class KOCursor : MonoBehaviour
{
    public KOCursorTarget parent { get; set; }
    public bool moving { get; private set; }
    public MenuInput input { get; set; }

    public void ProcessMovementInput() { throw new NotImplementedException("#10"); }

    public void Submit() { throw new NotImplementedException("#10"); }
}
