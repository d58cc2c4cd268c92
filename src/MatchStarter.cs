using UnityEngine;
using UnityEngine.SceneManagement;

public static class MatchStarter {
	/// <summary>
	/// hostIp is null on the guest. Both peers pass the same seed. The host plays home, the guest
	/// away, both sides human: the match scene's Global plays each side from its exchanged inputs
	/// (see FrameRegulator), which NetInputSharing sends and receives.
	/// </summary>
	public static void StartNetplay( bool isHost, string hostIp, int seed ) {
		Configuration.netPlay = true;
		Configuration.matchmaking = false;
		Configuration.isHost = isHost;
		Configuration.homeHuman = Configuration.awayHuman = true;
		Platform.SetSeed( seed );
		// Left at 1 if the match is not played to the end: the next CheckRatingStatus takes the penalty.
		RankManager.netplayStatus = 1;
		RankManager.SaveLocalData();
		TurnBasedInputChannel.remotePlayer = new TurnBasedInputChannel();
		SceneManager.LoadScene( "Match" );
		new GameObject( "NetInputSharing" ).AddComponent<NetInputSharing>();
	}

	/// <summary>
	/// At full time the match is no longer in progress; the rating follows the score unless both
	/// captains asked for a friendly.
	/// </summary>
	public static void FullTime( int homeGoals, int awayGoals ) {
		RankManager.netplayStatus = 0;
		if( Game.Captain.home.requestFriendlyStatus && Game.Captain.away.requestFriendlyStatus ) RankManager.SaveLocalData();
		else if( Configuration.isHost ) RankManager.UpdateRanking( homeGoals, awayGoals );
		else RankManager.UpdateRanking( awayGoals, homeGoals );
	}
}
