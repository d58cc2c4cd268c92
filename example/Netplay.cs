using System;
using System.Threading;
using Lobby;
using UnityEngine;

/// <summary>
/// The online menu in a console: makes the objects that outlive every scene, presents Matchmaking's
/// requests as the menu would and prints the status keys as they change, until the match would
/// start. Arguments: find | invite NAME | accept, then optionally team=TEAM, cancel=SECONDS or
/// quit=SECONDS (that request is presented so many seconds after the first one).
/// </summary>
public static class Netplay
{
	public static int Run(string[] args)
	{
		string mode = args.Length > 1 ? args[1] : "find";
		Matchmaking.MatchmakingRequest request = null, stop = null;
		double stopAfter = -1, requestTime = 0, errorTime = -1;
		foreach (string a in args)
		{
			string value = a.Substring(a.IndexOf('=') + 1);
			if (a.StartsWith("team=")) DataManager.netplayTeam = Enum.Parse<TeamID>(value, true);
			if (a.StartsWith("cancel=")) stop = new Matchmaking.Requests.Cancel();
			if (a.StartsWith("quit=")) stop = new Matchmaking.Requests.QuitMatch();
			if (stop != null && stopAfter < 0) stopAfter = double.Parse(value);
		}
		if (mode == "invite") LobbyService.friendToInvite = args.Length > 2 ? args[2] : null;

		new GameObject("SteamManager").AddComponent<SteamManager>();
		new GameObject("Matchmaking").AddComponent<Matchmaking>();
		EngineLoop.Frame();
		Matchmaking.PresentRequest(new Matchmaking.Requests.Startup());

		string shown = null;
		DateTime start = DateTime.UtcNow;
		for (;;)
		{
			EngineLoop.Frame();
			Thread.Sleep(10);
			double t = (DateTime.UtcNow - start).TotalSeconds;
			string line = Matchmaking.status + "  " + MatchmakingMessages.primaryInfo.key + " / " + MatchmakingMessages.secondaryInfo.key;
			if (line != shown) Console.WriteLine(t.ToString("0.00").PadLeft(6) + "s  " + line);
			shown = line;

			if (request == null && Matchmaking.status == Matchmaking.Status.Available && (mode != "accept" || Matching.receivedInvitation))
			{
				request = mode == "accept" ? new Matchmaking.Requests.AcceptInvitation() : mode == "invite" ? new Matchmaking.Requests.InviteFriend() : new Matchmaking.Requests.FindMatch();
				Console.WriteLine("present " + request.GetType().Name);
				Matchmaking.PresentRequest(request);
				requestTime = t;
			}
			if (request != null && stop != null && stopAfter >= 0 && t > requestTime + stopAfter)
			{
				Console.WriteLine("present " + stop.GetType().Name);
				Matchmaking.PresentRequest(stop);
				stopAfter = -1;
			}
			if (stop != null && stopAfter < 0 && !stop.pending)
			{
				Console.WriteLine(stop.GetType().Name + (stop.hasError ? " failed: " + stop.error : " done") + "; matchmaking " + Matchmaking.status);
				return 0;
			}
			if (request != null && !request.pending && stop == null && Matchmaking.status == Matchmaking.Status.Available)
			{
				Console.WriteLine(request.GetType().Name + (request.canceled ? " cancelled" : request.hasError ? " failed: " + request.error : " done"));
				return 0;
			}
			if (Matchmaking.status == Matchmaking.Status.StartingMatch)
			{
				Console.WriteLine("prematch info exchanged: " + NetManager.myOnlineID + " (" + RankManager.OwnRanking + ") vs " + NetManager.opponentOnlineID + " (" + RankManager.OpponentRanking + "); home " + DataManager.homeTeam + ", away " + DataManager.awayTeam + "; seed " + Matchmaking._.matchSeed + (Matching.isHost ? "; hosting" : "; guest"));
				Console.WriteLine("the match would start now: MatchStarter.StartNetplay (#8)");
				// The opponent may still be reading our info: keep the connection a moment.
				Thread.Sleep(1000);
				return 0;
			}
			// The error's keys come once the teardown has run.
			if (Matchmaking.status != Matchmaking.Status.Error) errorTime = -1;
			else if (errorTime < 0) errorTime = t;
			else if (t > errorTime + 1 && stop == null) return 1;
			if (t > 120)
			{
				Console.WriteLine("timed out");
				return 1;
			}
		}
	}
}
