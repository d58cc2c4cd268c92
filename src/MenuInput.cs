using System;
using UnityEngine;

/// <summary>
/// One controller's menu input, read from the engine's Input buttons named as UInput says.
/// </summary>
public class MenuInput
{
    /// <summary>
    /// The debug language switch: these buttons held together, on a menu or a match controller.
    /// </summary>
    public static readonly InputActions[] debugSequence = { InputActions.Left, InputActions.Right, InputActions.Cancel };

    public readonly InputSource source;

    public MenuInput(InputSource source)
    {
        this.source = source;
    }

    string ButtonName(InputActions action)
    {
        return "P" + ((int)source + 1) + "_" + action;
    }

    /// <summary> True only in the frame in which the action's button went down. </summary>
    public bool CheckPressed(InputActions action) { return Input.GetButtonDown(ButtonName(action)); }
    public bool CheckSubmit() { return CheckPressed(InputActions.Submit); }
    public bool CheckCancel() { return CheckPressed(InputActions.Cancel); }
    public bool CheckDebugSequence() { return Array.TrueForAll(debugSequence, a => Input.GetButton(ButtonName(a))); }
}
