using System;
using System.Collections.Generic;

/// <summary>
/// Lockstep frame buffer of one player's inputs.
/// </summary>
public class TurnBasedInputChannel : ITurnBasedPlayer<InputState>
{
    public static TurnBasedInputChannel remotePlayer;

    public InputState CurrentInput { get { throw new NotImplementedException("#8"); } }

    /// <summary>
    /// Every input registered so far, one a frame from frame 0.
    /// </summary>
    public readonly List<InputState> inputs = new List<InputState>();

    public void RegisterInput(InputState state) { inputs.Add(state); }
}
