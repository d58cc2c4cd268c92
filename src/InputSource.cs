/// <summary>
/// Declaration order is the menu controller index.
/// </summary>
public enum InputSource
{
    Player1, Player2, Player3, Player4,
}
