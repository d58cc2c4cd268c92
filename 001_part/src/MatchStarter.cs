using System;

public static class MatchStarter {
	/// <summary>
	/// hostIp is null on the guest. Both peers pass the same seed.
	/// </summary>
	public static void StartNetplay( bool isHost, string hostIp, int seed ) { throw new NotImplementedException( "#8" ); }
}
