using System.Collections.Generic;

/// <summary>
/// Lockstep frame buffer of one player's inputs.
/// </summary>
public class TurnBasedInputChannel : ITurnBasedPlayer<InputState>
{
    public static TurnBasedInputChannel remotePlayer;

    /// <summary>
    /// The input of the frame FrameRegulator is stepping.
    /// </summary>
    public InputState CurrentInput { get { return inputs[FrameRegulator.frame]; } }

    /// <summary>
    /// Every input registered so far, one a frame from frame 0.
    /// </summary>
    public readonly List<InputState> inputs = new List<InputState>();

    public void RegisterInput(InputState state) { inputs.Add(state); }
}
