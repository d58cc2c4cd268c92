/// <summary>
/// How the next match is played.
/// </summary>
public static class Configuration
{
	public static bool netPlay;
	public static bool isHost;
	public static bool matchmaking;
	public static bool homeHuman;
	public static bool awayHuman;
	/// <summary> The clock's length of a half, in seconds of game time. </summary>
	public static int halfLength = 180;
	/// <summary> A match drawn at full time is settled by a penalty shootout. </summary>
	public static bool penaltyShootout;
}
