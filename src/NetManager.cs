/// <summary>
/// Static online state: whether the opponent is a friend, and both players' online IDs.
/// </summary>
public static class NetManager {
	public static bool playAgainstFriend;
	public static string myOnlineID;
	public static string opponentOnlineID;
}
