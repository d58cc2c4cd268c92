/*
 * Drives a built match scene frame by frame with scripted player 1 input and checks that the
 * stick, shoot, pass, tactics, debug and pause buttons reach the home team. The constructor sets
 * global Configuration values and a fixed seed before building the scene, and Dispose puts them
 * back, so each test starts the same way and later classes do not inherit a human home side. Time
 * only moves through EngineLoop.Frame calls made by Until, Frames and Press, and input is set on
 * UnityEngine.Input before those frames run.
 */
using System;
using Game;
using UnityEngine;
using Xunit;

/// <summary> A match whose home team is played on player 1's scripted gamepad. </summary>
public class HumanTests : IDisposable
{
	/// <summary>
	/// Field initializers run before the constructor body, so this captures the half length in
	/// force before it is overridden; Dispose writes it back.
	/// </summary>
	readonly int halfLength = Configuration.halfLength;

	public HumanTests()
	{
		Configuration.homeHuman = true;
		Configuration.halfLength = 180;
		// A fixed seed makes the random choices in the build and in the frames after it repeat on
		// every run.
		Platform.SetSeed(1);
		MatchScene.Build(true);
		// One frame after building lets the scene start before any test reads its state.
		EngineLoop.Frame();
	}

	public void Dispose()
	{
		Configuration.homeHuman = false;
		Configuration.halfLength = halfLength;
	}

	static void Until(Func<bool> done, float seconds)
	{
		// The loop runs at most seconds * framesPerSec frames and stops early once done holds; at
		// 60 frames a second, 20 seconds allows 1200 frames. done is checked again afterwards, so
		// a condition met on the last frame still passes.
		for (int i = 0; i < seconds * Platform.framesPerSec && !done(); i++)
			EngineLoop.Frame();
		Assert.True(done(), "timed out");
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
			EngineLoop.Frame();
	}

	static void Stick(float x, float z)
	{
		UnityEngine.Input.SetAxis("P1_MoveX", x);
		UnityEngine.Input.SetAxis("P1_MoveY", z);
	}

	static void Hold(string button, bool down)
	{
		UnityEngine.Input.SetButton("P1_" + button, down);
	}

	static void Press(string button)
	{
		// The button is down for exactly one frame and then released, so it registers as a single
		// press; the release is only seen on the caller's next frame.
		Hold(button, true);
		EngineLoop.Frame();
		Hold(button, false);
	}

	/// <summary> The kick-off receiver has the ball and the stick. </summary>
	static Player OnTheBall()
	{
		// Waits up to 20 seconds for the home captain to have a joystick player who also holds the
		// ball.
		Until(() => Captain.home.joyPlayer != null && Master._.currentPossessor == Captain.home.joyPlayer, 20);
		return Captain.home.joyPlayer;
	}

	[Fact]
	public void TheStickMovesTheJoystickPlayer()
	{
		Player p = OnTheBall();
		Vector3 start = p.pos;
		Stick(1, 0);
		Frames(60);
		Assert.Same(p, Captain.home.joyPlayer);
		// A stick of (1, 0) must move the player more than 4 units along x in 60 frames, with
		// under 1 unit of drift along z.
		Assert.True(p.pos.x - start.x > 4f, "moved " + (p.pos - start));
		Assert.True(Mathf.Abs(p.pos.z - start.z) < 1f, "moved " + (p.pos - start));
	}

	[Fact]
	public void TheShootButtonKicksTheBallAlongTheStick()
	{
		Player p = OnTheBall();
		// (0.6, 0, 0.8) already has length 1, so its dot product with the normalized ball velocity
		// is a cosine; above 0.95 means within about 18 degrees of the stick.
		Vector3 dir = new Vector3(0.6f, 0, 0.8f);
		Stick(dir.x, dir.z);
		Frames(20);
		Press("Shoot");
		Frames(3);
		Vector3 v = Ball._.vel.ZeroY();
		Assert.True(v.magnitude > 15f, "ball at " + v);
		Assert.True(Vector3.Dot(v.normalized, dir) > 0.95f, "ball at " + v);
		Assert.Same(p, Referee._.lastTouch);
	}

	[Fact]
	public void APassAlongTheHeldStickReachesTheTeamMate()
	{
		Player p = OnTheBall();
		// A non-keeper team-mate between 8 and 30 units away, far enough for a real pass and near
		// enough to arrive within 180 frames.
		Player mate = Captain.home.team.Find(m => m != p && !m.isKeeper && Vector3.Distance(m.pos, p.pos) is > 8f and < 30f);
		Vector3 dir = (mate.pos - p.pos).ZeroY().normalized;
		Stick(dir.x, dir.z);
		Press("Pass");
		// Right after the press the joystick player has already moved off the passer, so the
		// receiver is read here, before the ball arrives.
		Player receiver = Captain.home.joyPlayer;
		Assert.NotSame(p, receiver);
		Frames(180);
		Assert.Same(receiver, Master._.currentPossessor);
		Assert.True(receiver.ballDistance <= Tunables._.dribbling.disengageDistance, "ball at " + receiver.ballDistance);
	}

	[Fact]
	public void HoldingTheTacticButtonChangesTheTacticAndItsName()
	{
		// The button is held, not pressed: after 30 frames the tactic is still Balanced while the
		// HUD feedback has grown, after 40 more it becomes Attacking, and 90 further held frames
		// leave it there, so one hold changes the tactic once.
		Hold("Tactics", true);
		Frames(30);
		Assert.Equal(TacticID.Balanced, Captain.home.tactic.ID);
		Assert.True(GameHUD._.homeTacticFeedback.transform.localScale.x > 10f);
		Frames(40);
		Assert.Equal(TacticID.Attacking, Captain.home.tactic.ID);
		Assert.Equal("Attacking", GameHUD._.homeTactic.text);
		Frames(90);
		Assert.Equal(TacticID.Attacking, Captain.home.tactic.ID);
		Assert.Equal(TacticID.Balanced, Captain.away.tactic.ID);
	}

	[Fact]
	public void TheDebugSequenceSwitchesTheLanguageOncePerPress()
	{
		// Holding Left, Right and Cancel together is the debug sequence; a single frame switches
		// the language to Chinese.
		foreach (string b in new[] { "Left", "Right", "Cancel" })
			Hold(b, true);
		Frames(1);
		Assert.Equal(e_Languages.eL_Chinese, LocalizationManager._.language);
		Assert.True(new MenuInput(InputSource.Player1).CheckDebugSequence());
		// The language is reset by hand, and 30 frames with the buttons still held leave it
		// English; only releasing and pressing Cancel again switches it a second time.
		LocalizationManager._.language = e_Languages.eL_English;
		Frames(30);
		Assert.Equal(e_Languages.eL_English, LocalizationManager._.language);
		Hold("Cancel", false);
		Frames(1);
		Hold("Cancel", true);
		Frames(1);
		Assert.Equal(e_Languages.eL_Chinese, LocalizationManager._.language);
	}

	[Fact]
	public void AThrowInForTheHumanSideWaitsForTheExecutePress()
	{
		OnTheBall();
		Master._.ClearAnyPossessorAndNotify();
		// The ball is placed 0.3 units inside the touchline, moving outward at 8 units along x,
		// and was last touched by an away player, so the throw-in goes to the home side.
		Ball._.pos = new Vector3(Tunables.pitchWidth - 0.3f, 0.2f, 20);
		Ball._.SetVelocity(new Vector3(8, 0, 0));
		Referee._.SetLastTouch(Captain.away.team[5], false);
		Player thrower = null;
		// The assignment inside the condition keeps the last possessor, so thrower holds the home
		// player found when the wait ends.
		Until(() => (thrower = Master._.currentPossessor) != null && thrower.captain == Captain.home && Captain.home.joyPlayer == thrower, 5);
		// 600 frames without input must not take the throw: the thrower keeps the ball and the
		// set-play position lies on the line x = pitchWidth.
		Frames(600);
		Assert.Same(thrower, Master._.currentPossessor);
		Assert.Equal(Tunables.pitchWidth, Referee._.setPlayBallPosition.x);
		Press("Shoot");
		Until(() => Master._.currentPossessor == null && Ball._.vel.magnitude > 3f, 3);
		Until(() => Referee._.lastTouch != thrower, 10);
	}

	[Fact]
	public void ThePauseButtonPausesUntilItsScreenIsLeft()
	{
		OnTheBall();
		Press("Pause");
		Frames(1);
		Assert.True(Pause.pause);
		Assert.True(EndTimeScreen._.shown);
		// frameCount staying the same over 60 engine frames shows game frames stop while paused;
		// Submit, which has no P1_ prefix, leaves the pause screen.
		int frame = Frame.frameCount;
		Frames(60);
		Assert.Equal(frame, Frame.frameCount);
		UnityEngine.Input.SetButton("Submit", true);
		Frames(2);
		Assert.False(Pause.pause);
		Assert.True(Frame.frameCount > frame);
	}
}
