using System;

/// <summary>
/// Lockstep frame buffer of one player's inputs.
/// </summary>
public class TurnBasedInputChannel : ITurnBasedPlayer<InputState>
{
    public static TurnBasedInputChannel remotePlayer;

    public InputState CurrentInput { get { throw new NotImplementedException("#8"); } }

    public void RegisterInput(InputState state) { throw new NotImplementedException("#8"); }
}
