/// <summary>
/// Each value is a bit index of InputState.Buttons, so there must stay fewer than 32.
/// </summary>
public enum InputActions
{
    Move, Shoot, Pass, Trap, Sprint, Tactics, Pause, Submit, Cancel, Primary, Secondary, Up, Down, Left, Right,
}
