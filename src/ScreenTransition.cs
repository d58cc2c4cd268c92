/// <summary>
/// Direction of a screen change: none, forward or back.
/// </summary>
public enum ScreenTransition
{
    None, Forward, Back,
}
