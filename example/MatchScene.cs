using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Game;

/// <summary>
/// The match scene: the objects a Unity scene would hold, and the frames that play it.
/// </summary>
public static class MatchScene
{
	/// <summary>
	/// reset: the engine starts afresh first; SceneManager's "Match" builds without (see Register).
	/// </summary>
	public static Global Build(bool withHud = true, bool reset = true)
	{
		if (reset)
			EngineLoop.Reset();
		new GameObject("Ball").AddComponent<UBall>();
		if (withHud)
			BuildHud();
		new GameObject("FastHud").AddComponent<FastHud>();
		new GameObject("RecordIcon").AddComponent<RecordIcon>();
		new GameObject("DebugActionHandler").AddComponent<DebugActionHandler>();
		for (int i = 0; i < 4; i++)
		{
			var flag = new GameObject("CornerFlag" + i);
			flag.transform.position = new Vector3((i % 2 == 0 ? -1 : 1) * Tunables.pitchWidth, 0, (i < 2 ? -1 : 1) * Tunables.pitchLength);
			flag.AddComponent<Rigidbody>();
			flag.AddComponent<Flag>();
		}
		var global = new GameObject("Global");
		global.SetActive(false);
		var g = global.AddComponent<Global>();
		g.homePlayers = Team("Home");
		g.awayPlayers = Team("Away");
		global.SetActive(true);
		return g;
	}

	/// <summary> The scene "Match" that MatchStarter loads. </summary>
	public static void Register()
	{
		SceneManager.RegisterScene("Match", () => Build(true, false));
	}

	static void BuildHud()
	{
		var hud = new GameObject("GameHUD");
		hud.SetActive(false);
		var gameHUD = hud.AddComponent<GameHUD>();
		foreach (FieldInfo f in typeof(GameHUD).GetFields())
		{
			if (f.FieldType == typeof(HUDElement) || f.FieldType == typeof(GameObject))
			{
				var child = new GameObject(f.Name);
				child.transform.SetParent(hud.transform, false);
				f.SetValue(gameHUD, f.FieldType == typeof(GameObject) ? (object)child : child.AddComponent<HUDElement>());
			}
		}
		gameHUD.HUDGroup = hud.AddComponent<CanvasGroup>();
		hud.SetActive(true);
		new GameObject("EndTimeScreen").AddComponent<EndTimeScreen>();
		new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
	}

	static UPlayer[] Team(string side)
	{
		var team = new UPlayer[Tunables.MaxTeamSize];
		for (int i = 0; i < team.Length; i++)
		{
			var go = new GameObject(side + " " + i);
			go.tag = "Player";
			team[i] = go.AddComponent<UPlayer>();
		}
		return team;
	}

	/// <summary>
	/// Runs frames until the referee ends the match, printing the HUD once per minute of the clock;
	/// verbose also prints each player who gets the ball and each kick whose path ends in a goal.
	/// </summary>
	public static int Run(bool verbose = false)
	{
		int lastMinute = -1;
		string said = null;
		Player holder = null;
		float shot = -1;
		while (Referee._ == null || !Referee._.matchOver)
		{
			EngineLoop.Frame();
			if (verbose && Master._.currentPossessor != null && Master._.currentPossessor != holder)
			{
				holder = Master._.currentPossessor;
				Console.WriteLine("{0,-11} {1} ({2}) has the ball", ClockText(), holder.data.fullName, holder.captain.side);
			}
			Vector3 end = Ball._.predictedExitBounds;
			if (verbose && Ball._.lastBallTouch != shot && Ball._.predictedExitBoundsTime > 0 && Mathf.Abs(end.z) > Tunables.pitchLength
				&& Mathf.Abs(end.x) < Tunables.goalHalfWidth && end.y < Tunables.goalHeight && Referee._.lastTouch != null)
			{
				shot = Ball._.lastBallTouch;
				Console.WriteLine("{0,-11} shot on goal by {1} ({2})", ClockText(), Referee._.lastTouch.data.fullName, Referee._.lastTouch.captain.side);
			}
			if (GameHUD._.commentary.text != said)
			{
				said = GameHUD._.commentary.text;
				if (!string.IsNullOrWhiteSpace(said))
					Console.WriteLine(Report());
			}
			int minute = Clock._ == null ? -1 : Clock._.timeSecs / 60;
			if (minute != lastMinute)
			{
				lastMinute = minute;
				Console.WriteLine(Report());
			}
		}
		Console.WriteLine("Full time: " + Report());
		if (Referee._.penaltyShootout)
			Console.WriteLine("Penalties: " + Text(GameHUD._.homeShootoutProgress) + " - " + Text(GameHUD._.awayShootoutProgress));
		return 0;
	}

	static string Report()
	{
		var hud = GameHUD._;
		string clock = ClockText();
		string ball = hud.commentary.gameObject.activeSelf ? Text(hud.commentary) : Text(hud.possessor);
		return string.Format("{0,-11} {1} {2} {3} {4} - {5} {6} {7} {8}  [{9} | {10}]  {11}", clock, Text(hud.homeName), Text(hud.homeCode), End(hud.homeArrow),
			Text(hud.homeScore), Text(hud.awayScore), End(hud.awayArrow), Text(hud.awayCode), Text(hud.awayName), Text(hud.homeTactic), Text(hud.awayTactic), ball);
	}

	static string ClockText()
	{
		var hud = GameHUD._;
		return hud.injuryTime.gameObject.activeSelf ? Text(hud.injuryTime) : Text(hud.clockMinutes) + Text(hud.clockSeconds);
	}

	/// <summary> The way the team attacks, as its arrow points: up the pitch or down. </summary>
	static string End(HUDElement arrow)
	{
		return arrow.transform.up.y > 0 ? "^" : "v";
	}

	static string Text(HUDElement e)
	{
		return e.text;
	}
}
