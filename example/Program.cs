using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: does the engine's part. It builds the objects a scene would hold and runs frames.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string mode = args.Length > 0 ? args[0] : "frames";
		switch (mode)
		{
		case "match":
			int half;
			if (args.Length > 1 && int.TryParse(args[1], out half))
				Configuration.halfLength = half;
			Configuration.penaltyShootout = Array.IndexOf(args, "shootout") > 0;
			// The menu's part: the two teams, and the match's random numbers.
			DataManager.homeTeam = TeamID.England;
			DataManager.awayTeam = TeamID.Brazil;
			foreach (string a in args)
			{
				string value = a.Substring(a.IndexOf('=') + 1);
				if (a.StartsWith("home=")) DataManager.homeTeam = Enum.Parse<TeamID>(value, true);
				if (a.StartsWith("away=")) DataManager.awayTeam = Enum.Parse<TeamID>(value, true);
				if (a.StartsWith("seed=")) Platform.SetSeed(int.Parse(value));
			}
			// A gamepad script (a file argument) plays the home team.
			string pad = Array.Find(args, File.Exists);
			Configuration.homeHuman = pad != null;
			MatchScene.Build();
			if (pad != null)
			{
				// The menus' controllers come into the match with the human: its screens wait for P1_Submit.
				new GameObject("UInput").AddComponent<UInput>();
				Input.LoadScript(pad);
			}
			return MatchScene.Run(Array.IndexOf(args, "verbose") > 0);
		case "steamid":
			return SteamIDScene.Run();
		case "netplay":
			return Netplay.Run(args);
		case "frames":
			return RunFrames(args.Length > 1 ? int.Parse(args[1]) : 120);
		default:
			Console.Error.WriteLine("usage: example [frames N | match [halfSeconds] [shootout] [gamepadScript] [home=TEAM] [away=TEAM] [seed=N] [verbose] | steamid | netplay ...]");
			return 2;
		}
	}

	/// <summary>
	/// The scene every other scene sits beside: the online session's state machine.
	/// </summary>
	static int RunFrames(int frames)
	{
		new GameObject("Matchmaking").AddComponent<Matchmaking>();
		for (int i = 0; i < frames; i++)
			EngineLoop.Frame();
		Console.WriteLine("ran " + frames + " frames; matchmaking " + Matchmaking.status);
		return 0;
	}
}
