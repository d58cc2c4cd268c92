/*
 * Drives a full match scene frame by frame to check the referee's decisions: throw-ins, goal
 * kicks, corners, goals, the half-time end swap, full time and timed event delivery. Each match
 * test starts from the same seeded kick-off. It then places the ball and its last touch by hand
 * and polls referee state under a frame budget.
 */
using System;
using Game;
using UnityEngine;
using Xunit;

public class RefereeTests
{
	static float W { get { return Tunables.pitchWidth; } }
	static float L { get { return Tunables.pitchLength; } }

	/// <summary>
	/// Runs at most seconds times framesPerSec frames, stopping early once done holds, then asserts
	/// done so a slow decision fails as a timeout.
	/// </summary>
	static void Until(Func<bool> done, float seconds)
	{
		for (int i = 0; i < seconds * Platform.framesPerSec && !done(); i++)
			EngineLoop.Frame();
		Assert.True(done(), "timed out");
	}

	/// <summary> A match in open play: the clock has run 3 s since the kick-off. </summary>
	static void KickedOff(bool hud = false)
	{
		// The fixed seed makes every test start from the same match.
		Platform.SetSeed(1);
		MatchScene.Build(hud);
		EngineLoop.Frame();
		// Waits until the clock has started and at least 3 s remain before halfLength, so no test
		// begins right at the end of the half.
		Until(() => Clock._.time > 0 && Clock._.time < Configuration.halfLength - 3, 30);
	}

	static Player Outfield(Captain c)
	{
		// Index 5 is a fixed squad slot, so each test uses the same player of a side.
		return c.team[5];
	}

	/// <summary> The ball leaves the pitch with the given last touch, far from the players. </summary>
	static void Kick(Player touch, Vector3 from, Vector3 vel)
	{
		// Raises the start height to at least the ball radius so the ball never starts below the
		// ground.
		from.y = Mathf.Max(from.y, Tunables._.ball.radius);
		// Frees the ball from any holder before it is moved, so no possession overrides the placed
		// position.
		Master._.ClearAnyPossessorAndNotify();
		Ball._.pos = from;
		Ball._.SetVelocity(vel);
		Referee._.SetLastTouch(touch, false);
	}

	[Fact]
	public void TouchlineGivesAThrowInToTheOtherSide()
	{
		KickedOff();
		// The ball starts 0.3 inside the touchline at x = W and moves at +8 on x, so it crosses x
		// = W at z = 20.
		Kick(Outfield(Captain.home), new Vector3(W - 0.3f, 0, 20), new Vector3(8, 0, 0));
		Until(() => Referee._.setPlayBallPosition.x == W, 3);
		Assert.Equal(20, Referee._.setPlayBallPosition.z, 0);
		// The throw-in goes to the side that did not touch last, so an away player must take the
		// next touch.
		Until(() => Referee._.lastTouch.captain == Captain.away, 5);
	}

	[Fact]
	public void GoalLineOffAnAttackerGivesAGoalKickAndOffADefenderACorner()
	{
		KickedOff();
		// Both kicks go over the goal line that the home side attacks.
		float z = Mathf.Sign(Captain.home.targetGoalPosition.z);
		Kick(Outfield(Captain.home), new Vector3(15, 0, z * (L - 0.3f)), new Vector3(0, 0, z * 8));
		Until(() => Mathf.Abs(Referee._.setPlayBallPosition.z) > L, 3);
		// A home attacker's touch gives a goal kick, taken by the away side's squad slot 0.
		Until(() => Referee._.lastTouch == Captain.away.team[0], 20);

		EngineLoop.Frame();
		Kick(Outfield(Captain.away), new Vector3(-15, 0, z * (L - 0.3f)), new Vector3(0, 0, z * 8));
		// Off an away defender the corner is placed at the corner flag on the ball's side: x = -15
		// maps to -W.
		Until(() => Referee._.setPlayBallPosition == new Vector3(-W, 0, z * L), 3);
		Assert.Equal(new Vector3(-W, 0, z * L), Ball._.pos.ZeroY());
		Until(() => Referee._.lastTouch.captain == Captain.home && Referee._.lastTouch.spot != 0, 20);
	}

	[Fact]
	public void BallBetweenThePostsUnderTheBarIsAGoal()
	{
		KickedOff();
		float z = Mathf.Sign(Captain.away.targetGoalPosition.z);
		// Height 1 and x = 1 put the ball under the bar and between the posts, 0.5 from the line
		// at speed 15.
		Kick(Outfield(Captain.away), new Vector3(1, 1, z * (L - 0.5f)), new Vector3(0, 0, z * 15));
		Until(() => Referee._.scoreAway == 1, 1);
		Assert.Equal(0, Referee._.scoreHome);
		Assert.Equal(Captain.Side.Away, Referee._.lastGoalSide);
	}

	[Fact]
	public void TimeUpSwapsEndsAtHalfTimeAndShowsFullTimeAtTheEnd()
	{
		// Also builds the HUD; the checks below read EndTimeScreen._.
		KickedOff(true);
		bool up = Captain.home.playUpwards;
		float target = Captain.home.targetGoalPosition.z;
		Global._.SendMessage(Referee._, new Messages.TimeUp());
		Until(() => EndTimeScreen._.shown && EndTimeScreen._.type == EndTimeScreen.MessageScreenTypes.halfTime, 5);
		Until(() => Captain.home.playUpwards != up, 10);
		Assert.Equal(-target, Captain.home.targetGoalPosition.z);
		float swapped = Platform.gameTime;
		// Waits for the restarted half's first touch, so the second TimeUp falls in the second
		// half.
		Until(() => Referee._.lastTouchTime > swapped, 30);
		Global._.SendMessage(Referee._, new Messages.TimeUp());
		Until(() => EndTimeScreen._.shown && EndTimeScreen._.type == EndTimeScreen.MessageScreenTypes.fullTime, 5);
		Until(() => Referee._.matchOver, 10);
	}

	[Fact]
	public void AnEventIsDeliveredAtItsFrame()
	{
		MatchScene.Build(false);
		EngineLoop.Frame();
		// Schedules the event ten frames ahead of the current frame count.
		var e = new Messages.EventMessage { frame = Frame.frameCount + 10 };
		EventsManager.AddEvent(e);
		// One frame before the target the event must not have arrived yet, and it must arrive on
		// the next frame.
		Until(() => Frame.frameCount == e.frame - 1, 1);
		Assert.Null(Referee._.lastEvent);
		EngineLoop.Frame();
		Assert.Same(e, Referee._.lastEvent);
	}
}
