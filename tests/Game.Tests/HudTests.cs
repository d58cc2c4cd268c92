/*
 * Runs a whole match scene frame by frame through EngineLoop.Frame and checks what the HUD and
 * nearby systems show. StartMatch makes both sides computer-controlled, builds the scene and waits
 * until the clock is running inside the first half, then 120 frames more, so each test starts in
 * live play with GameHUD._, Clock._, Ball._ and the other singletons set. Tests move the clock,
 * score a goal, show commentary, hide the HUD, run a replay and push the ball past a corner flag;
 * the last two reset the engine and build one screen or text component alone.
 */
using System.Reflection;
using Game;
using UnityEngine;
using Xunit;

public class HudTests
{
	static GameHUD StartMatch()
	{
		Configuration.homeHuman = Configuration.awayHuman = false;
		MatchScene.Build(true);
		// Until the kick-off starts the clock.
		Frames(1);
		// Gives up after 1800 frames rather than loop forever if the clock never starts.
		for (int i = 0; i < 1800 && !(Clock._.time > 0 && Clock._.time < Configuration.halfLength); i++)
			Frames(1);
		Frames(120);
		return GameHUD._;
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
			EngineLoop.Frame();
	}

	[Fact]
	public void TheClockShowsMinutesAndSecondsThenInjuryTime()
	{
		var hud = StartMatch();
		Clock._.HaltClock();
		// 125 s shows as 2 minutes and 05, the seconds padded to two digits.
		Clock._.ForceTime(125);
		Frames(1);
		Assert.Equal("2:05", hud.clockMinutes.text + hud.clockSeconds.text);
		Assert.True(hud.clockMinutes.gameObject.activeInHierarchy);

		Clock._.ForceTime(1);
		Clock._.ContinueClock();
		Clock._.StoppageBegin();
		// From time 1 with a stoppage begun, 90 frames must bring additional time, where the
		// injury text replaces the minutes.
		Frames(90);
		Assert.True(Clock._.inAdditionalTime);
		Assert.Equal("INJURY TIME", hud.injuryTime.text);
		Assert.True(hud.injuryTime.gameObject.activeInHierarchy);
		Assert.False(hud.clockMinutes.gameObject.activeInHierarchy);

		Clock._.StoppageEnd();
		for (int i = 0; i < 120 && !Clock._.timeUp; i++)
			Frames(1);
		Assert.False(Clock._.HasStoppedFor(1));
		// HasStoppedFor(1) is false just after time is up and true 61 frames later, just over one
		// second of 60 frames.
		Frames(61);
		Assert.True(Clock._.HasStoppedFor(1));
	}

	[Fact]
	public void AGoalChangesTheScoreTextOnce()
	{
		var hud = StartMatch();
		string before = hud.homeScore.text + hud.awayScore.text;
		int changes = 0, goals = Referee._.scoreHome + Referee._.scoreAway;
		// In open play, where the referee watches the ball.
		for (int i = 0; i < 1800 && Clock._.stoppage; i++)
			Frames(1);
		Master._.ClearAnyPossessorAndNotify();
		// The ball starts half a unit before the end line at Tunables.pitchLength, moving towards
		// it at 20 units per second.
		Ball._.pos = new Vector3(0, 0.5f, Tunables.pitchLength - 0.5f);
		Ball._.SetVelocity(new Vector3(0, 0, 20));
		for (int i = 0; i < 240; i++)
		{
			string shown = hud.homeScore.text + hud.awayScore.text;
			Frames(1);
			// Counts frames whose shown score differs from the frame before, so a score redrawn
			// twice would fail.
			if (hud.homeScore.text + hud.awayScore.text != shown)
				changes++;
		}
		Assert.Equal(goals + 1, Referee._.scoreHome + Referee._.scoreAway);
		Assert.Equal(1, changes);
		Assert.NotEqual(before, hud.homeScore.text + hud.awayScore.text);
	}

	[Fact]
	public void ACommentaryMessageReplacesThePossessorForItsTime()
	{
		var hud = StartMatch();
		hud.SetCommentaryMessage("What a save!", 1f);
		Frames(30);
		Assert.Equal("What a save!", hud.commentary.text);
		Assert.True(hud.commentary.gameObject.activeSelf);
		// The message takes the possessor's place while it lasts.
		Assert.False(hud.possessor.gameObject.activeSelf);
		Frames(60);
		// After 1.5 s the 1 s message has gone and the text is a single space.
		Assert.Equal(" ", hud.commentary.text);
	}

	[Fact]
	public void ShowHUDFalseHidesTheElements()
	{
		var hud = StartMatch();
		hud.ShowHUD(false);
		Frames(1);
		// Every public HUDElement field of GameHUD is checked, each reported by its field name.
		foreach (FieldInfo f in typeof(GameHUD).GetFields())
			if (f.FieldType == typeof(HUDElement))
				Assert.False(((HUDElement)f.GetValue(hud)).gameObject.activeInHierarchy, f.Name);
		hud.ShowHUD(true);
		// ShowHUD(true) shows the elements again without waiting for a frame.
		Assert.True(hud.homeScore.gameObject.activeInHierarchy);
		Assert.True(hud.clockMinutes.gameObject.activeInHierarchy);
	}

	[Fact]
	public void AReplayPutsTheBallBackAndCallsItsCallback()
	{
		StartMatch();
		Frames(300);
		Vector3 at = Ball._.pos;
		bool called = false;
		UGameRecorder._.StartReplay(() => called = true);
		Assert.True(FastHud._.recordIconShown);
		Frames(2);
		// Two frames into the replay the ball has been moved from where live play left it.
		Assert.NotEqual(at, Ball._.pos);
		for (int i = 0; i < 600 && !called; i++)
			Frames(1);
		Assert.True(called);
		Assert.False(UGameRecorder._.replaying);
		Assert.False(FastHud._.recordIconShown);
		// When the callback runs the replay has ended and the ball is back exactly where it was.
		Assert.Equal(at, Ball._.pos);
	}

	[Fact]
	public void ACornerFlagTurnsWhenTheBallPassesNextToIt()
	{
		StartMatch();
		Rigidbody near = GameObject.Find("CornerFlag3").GetComponent<Rigidbody>(), far = GameObject.Find("CornerFlag0").GetComponent<Rigidbody>();
		// The ball passes 0.3 units beside the near flag and 0.2 above its base, moving at 10
		// units per second.
		Ball._.pos = near.transform.position + new Vector3(-0.3f, 0.2f, 0);
		Ball._.SetVelocity(new Vector3(0, 0, -10));
		Frames(1);
		// Zeroing both flags after the first frame leaves only the second frame's push to measure.
		foreach (Rigidbody rb in new[] { near, far })
		{
			rb.angularVelocity = Vector3.zero;
			rb.transform.rotation = Quaternion.identity;
		}
		Frames(1);
		// The near flag must spin fast and the far one barely.
		Assert.True(near.angularVelocity.magnitude > 5f, "near flag turns at " + near.angularVelocity);
		Assert.True(far.angularVelocity.magnitude < 1f, "far flag turns at " + far.angularVelocity);
	}

	[Fact]
	public void TheEndTimeScreenWaitsForAHumansSubmit()
	{
		EngineLoop.Reset();
		var screen = new GameObject("EndTimeScreen").AddComponent<EndTimeScreen>();
		bool exited = false;
		Configuration.homeHuman = true;
		try
		{
			// With a human on the home side the screen waits for input instead of closing by
			// itself.
			screen.Show(EndTimeScreen.MessageScreenTypes.pause, () => exited = true);
			for (int i = 0; i < 600; i++)
				screen.StepUpdate();
			Assert.False(exited);
			UnityEngine.Input.SetButton("Submit", true);
			// A frame runs between pressing Submit and StepUpdate before the press takes effect.
			EngineLoop.Frame();
			screen.StepUpdate();
			Assert.True(exited);
		}
		finally
		{
			// Restored even when an assertion fails, so later tests still start with two computer
			// sides.
			Configuration.homeHuman = false;
		}
	}

	[Fact]
	public void TextsComeFromTheKeyTableInTheChosenLanguage()
	{
		EngineLoop.Reset();
		var texts = new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
		Assert.Equal("INJURY TIME", texts.GetLocalizedText("InjuryTime"));
		Assert.Equal("Searching for players", texts.GetLocalizedText("SearchingPlayers"));
		// A key missing from the table comes back unchanged.
		Assert.Equal("NoSuchKey", texts.GetLocalizedText("NoSuchKey"));
		texts.DebugUseChinese();
		Assert.Equal("伤停补时", texts.GetLocalizedText("InjuryTime"));
	}
}
