/*
 * Drives an online session from the console. It reads the arguments into static settings, creates
 * the matchmaking objects and presents Startup, then loops over engine frames. Each pass prints
 * any change of status or info keys, presents the chosen request once the rating check has run,
 * and can present a delayed cancel or quit. While an online match runs, it prints the score and
 * ball, and presents QuitMatch when the match ends or the connection is lost. The run returns 0
 * once the last request settles, and 1 on a lasting error or after 120 seconds outside a match.
 */
using System;
using System.Globalization;
using System.Threading;
using Lobby;
using UnityEngine;
using UnityEngine.SceneManagement;
using Game;
using Input = UnityEngine.Input;

/// <summary>
/// The online menu in a console: makes the objects that outlive every scene, presents Matchmaking's
/// requests as the menu would and prints the status keys as they change, then plays the match.
/// Arguments: find | invite NAME | accept, then optionally team=TEAM, cancel=SECONDS or
/// quit=SECONDS (that request is presented so many seconds after the first one), half=SECONDS (the
/// match's halves), script=PATH (this machine's gamepad, P1), local (a local match is played while
/// matchmaking goes on).
/// </summary>
public static class Netplay
{
	/// <summary>
	/// Frames between printed ball lines during an online match; at the engine's frame rate this is
	/// several seconds of play.
	/// </summary>
	const int printEvery = 300;

	public static int Run(string[] args)
	{
		// args[0] is the word that picked this mode in Program, so the netplay mode comes second.
		string mode = args.Length > 1 ? args[1] : "find";
		Matchmaking.MatchmakingRequest request = null, stop = null;
		double stopAfter = -1, requestTime = 0, errorTime = -1;
		foreach (string a in args)
		{
			// The text after the first '='. With no '=', IndexOf gives -1 and the whole argument
			// is kept; "cancel=5" gives "5".
			string value = a.Substring(a.IndexOf('=') + 1);
			if (a.StartsWith("team=")) DataManager.netplayTeam = Enum.Parse<TeamID>(value, true);
			if (a.StartsWith("cancel=")) stop = new Matchmaking.Requests.Cancel();
			if (a.StartsWith("quit=")) stop = new Matchmaking.Requests.QuitMatch();
			// Only the first cancel= or quit= sets the delay. A later one still swaps the request
			// type but keeps that first delay.
			if (stop != null && stopAfter < 0) stopAfter = double.Parse(value);
			if (a.StartsWith("half=")) Configuration.halfLength = int.Parse(value);
			if (a.StartsWith("script=")) Input.LoadScript(value);
		}
		bool pad = Array.Exists(args, a => a.StartsWith("script="));
		// Only counts from index 2 on, past the "netplay" word and the mode.
		bool local = Array.IndexOf(args, "local") > 1;
		MatchScene.Register();
		if (mode == "invite") LobbyService.friendToInvite = args.Length > 2 ? args[2] : null;

		new GameObject("SteamManager").AddComponent<SteamManager>();
		new GameObject("Matchmaking").AddComponent<Matchmaking>();
		EngineLoop.Frame();
		Matchmaking.PresentRequest(new Matchmaking.Requests.Startup());

		string shown = null, hudShown = null;
		bool infoShown = false, rated = false, localOver = false;
		Referee localReferee = null;
		int printed = -1;
		DateTime start = DateTime.UtcNow;
		for (;;)
		{
			EngineLoop.Frame();
			// Only frames outside a match are throttled, so match frames run as fast as the loop
			// allows.
			if (Matchmaking.status != Matchmaking.Status.InMatch) Thread.Sleep(10);
			double t = (DateTime.UtcNow - start).TotalSeconds;
			string line = Matchmaking.status + "  " + MatchmakingMessages.primaryInfo.key + " / " + MatchmakingMessages.secondaryInfo.key;
			// A line is printed only when the status or either key changes; t is seconds since
			// start.
			if (line != shown) Console.WriteLine(t.ToString("0.00").PadLeft(6) + "s  " + line);
			shown = line;

			// The online menu checks the rating status once the leaderboard lookup has answered.
			if (!rated && RankManager.Initialized)
			{
				rated = true;
				bool reset = RankManager.CheckRatingStatus();
				Console.WriteLine("rating " + RankManager.OwnRanking + (reset ? " (reset for the new week)" : ""));
			}
			// Presented once, and only after the rating check. Accept also waits until an
			// invitation has arrived.
			if (rated && request == null && Matchmaking.status == Matchmaking.Status.Available && (mode != "accept" || Matching.receivedInvitation))
			{
				request = mode == "accept" ? new Matchmaking.Requests.AcceptInvitation() : mode == "invite" ? new Matchmaking.Requests.InviteFriend() : new Matchmaking.Requests.FindMatch();
				Console.WriteLine("present " + request.GetType().Name);
				Matchmaking.PresentRequest(request);
				requestTime = t;
			}
			// Loaded once. Keeping its referee lets the online-match branch below tell this match
			// apart from the online one.
			if (local && localReferee == null && rated && Matchmaking.status == Matchmaking.Status.Available)
			{
				Configuration.matchmaking = true;
				Configuration.homeHuman = pad;
				SceneManager.LoadScene("Match");
				EngineLoop.Frame();
				localReferee = Referee._;
			}
			if (Configuration.matchmaking && GameHUD._ != null && GameHUD._.matchMakingStatus.text != hudShown)
			{
				hudShown = GameHUD._.matchMakingStatus.text;
				Console.WriteLine(t.ToString("0.00").PadLeft(6) + "s  local match HUD: " + hudShown);
			}
			if (localReferee != null && localReferee.matchOver && !localOver)
			{
				localOver = true;
				Console.WriteLine(t.ToString("0.00").PadLeft(6) + "s  local match over at frame " + Frame.frameCount + (Matching.receivedInvitation ? ": invitation received" : ""));
			}
			// Fires once, stopAfter seconds after the main request. Resetting stopAfter to -1 lets
			// the next check watch the stop request.
			if (request != null && stop != null && stopAfter >= 0 && t > requestTime + stopAfter)
			{
				Console.WriteLine("present " + stop.GetType().Name);
				Matchmaking.PresentRequest(stop);
				stopAfter = -1;
			}
			// Also reached after the full-time QuitMatch, which is created with stopAfter still
			// negative.
			if (stop != null && stopAfter < 0 && !stop.pending)
			{
				Console.WriteLine(stop.GetType().Name + (stop.hasError ? " failed: " + stop.error : " done") + "; matchmaking " + Matchmaking.status);
				return 0;
			}
			// Without a stop request, the run ends when the main request has settled and
			// matchmaking is Available again.
			if (request != null && !request.pending && stop == null && Matchmaking.status == Matchmaking.Status.Available)
			{
				Console.WriteLine(request.GetType().Name + (request.canceled ? " cancelled" : request.hasError ? " failed: " + request.error : " done"));
				return 0;
			}
			if (Matchmaking.status == Matchmaking.Status.StartingMatch && !infoShown)
			{
				infoShown = true;
				Console.WriteLine("prematch info exchanged: " + NetManager.myOnlineID + " (" + RankManager.OwnRanking + ") vs " + NetManager.opponentOnlineID + " (" + RankManager.OpponentRanking + "); home " + DataManager.homeTeam + ", away " + DataManager.awayTeam + "; seed " + Matchmaking._.matchSeed + (Matching.isHost ? "; hosting" : "; guest"));
			}
			if (Matchmaking.status == Matchmaking.Status.InMatch && Referee._ != null && Referee._ != localReferee)
			{
				// Several loop passes can share one frame number while the match waits for remote
				// input; printed keeps each frame to one line.
				if (Frame.frameCount % printEvery == 0 && Frame.frameCount != printed)
				{
					printed = Frame.frameCount;
					Vector3 b = Ball._.pos;
					Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "frame {0}  {1}-{2}  ball ({3:F4}, {4:F4}, {5:F4})", printed, Referee._.scoreHome, Referee._.scoreAway, b.x, b.y, b.z));
				}
				// Nobody at this pad: a person would press submit on the half-time and full-time screens.
				if (!pad) Input.SetButton("P1_Submit", EndTimeScreen._.shown && !Input.GetButton("P1_Submit"));
				// Only ShowDisconnection leaves a message; the other screens clear it.
				bool lost = EndTimeScreen._.message != null;
				// Runs once, because stop is set in this block.
				if ((Referee._.matchOver || lost) && stop == null)
				{
					Console.WriteLine(lost ? "disconnection screen: " + EndTimeScreen._.message : "full time " + GameHUD._.homeName.text + " " + Referee._.scoreHome + "-" + Referee._.scoreAway + " " + GameHUD._.awayName.text + " at frame " + Frame.frameCount + "; ratings: own " + RankManager.OwnRanking + ", opponent " + RankManager.OpponentRanking + "; match in progress " + RankManager.netplayStatus);
					// The opponent may still be stepping its last frames: keep the connection a moment.
					for (var end = DateTime.UtcNow.AddSeconds(1); DateTime.UtcNow < end; Thread.Sleep(10)) EngineLoop.Frame();
					stop = new Matchmaking.Requests.QuitMatch();
					Console.WriteLine("present " + stop.GetType().Name);
					Matchmaking.PresentRequest(stop);
				}
				// Skips the error and timeout checks below, so a match longer than 120 seconds is
				// not cut off.
				continue;
			}
			// The error's keys come once the teardown has run.
			if (Matchmaking.status != Matchmaking.Status.Error) errorTime = -1;
			else if (errorTime < 0) errorTime = t;
			else if (t > errorTime + 1 && stop == null) return 1;
			// Counted from the start of the run, with no reset.
			if (t > 120)
			{
				Console.WriteLine("timed out");
				return 1;
			}
		}
	}
}
