/// <summary>
/// Screen identifiers, with None as the value that names no screen.
/// </summary>
public enum ScreenID
{
    None, Title, MainMenu, TeamSelect, Squad, Options, Leaderboard, OnlineLobby,
}
