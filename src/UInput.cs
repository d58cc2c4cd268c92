using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The menu controllers, one per InputSource in declaration order. Controller n reads the engine's
/// Input buttons named "P" + (n + 1) + "_" + the InputActions name: "P1_Submit", "P2_Cancel",
/// "P1_Up" (the scripted gamepad of the engine stand-in sets them by these names).
/// </summary>
public class UInput : MonoBehaviour
{
    public static UInput _;

    public List<MenuInput> menuInputs = new List<MenuInput>();

    void Awake()
    {
        _ = this;
        if (menuInputs.Count == 0)
            foreach (InputSource source in Enum.GetValues(typeof(InputSource)))
                menuInputs.Add(new MenuInput(source));
    }

    /// <summary> Null for an index with no controller. </summary>
    public MenuInput GetMenuController(int index)
    {
        return index >= 0 && index < menuInputs.Count ? menuInputs[index] : null;
    }
}
