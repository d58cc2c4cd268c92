/// <summary>
/// Callback that receives the PlayerListItem that was selected.
/// </summary>
public delegate void PlayerSelectedCallback(PlayerListItem item);
