/*
 * Checks AI decisions, chasing, goalkeeping, tactical positions and joystick-player handling, some
 * in seeded AI-only match scenes and some on captains and players built by hand. KickedOff builds
 * a scene and waits for the first touch plus half a second; PlaceBall and Send then set up a
 * situation by moving the ball and sending messages such as Freeze through Global._. Until and
 * Frames take seconds and convert them to frames with framesPerSec.
 */
using System;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;

public class PlayerTests
{
	static void Until(Func<bool> done, float seconds)
	{
		for (int i = 0; i < seconds * Platform.framesPerSec && !done(); i++)
			EngineLoop.Frame();
		Assert.True(done(), "timed out");
	}

	static void Frames(float seconds)
	{
		for (int i = 0; i < seconds * Platform.framesPerSec; i++)
			EngineLoop.Frame();
	}

	/// <summary> A match in open play after its kick-off pass. </summary>
	static void KickedOff(int seed)
	{
		Platform.SetSeed(seed);
		MatchScene.Build(false);
		EngineLoop.Frame();
		// The first touch marks the kick-off as taken; the extra half second lets play settle
		// before the test moves the ball.
		Until(() => Referee._.lastTouch != null, 30);
		Frames(0.5f);
	}

	static void Send(Captain c, Func<Player, bool> which, ProcMessage m)
	{
		foreach (Player p in c.team.Where(which))
			Global._.SendMessage(p, m);
	}

	static void PlaceBall(Vector3 p)
	{
		// Possession is cleared first so no player still carries the ball; y is set to the ball
		// radius so it rests on the ground, and velocity is zeroed.
		Master._.ClearAnyPossessorAndNotify();
		p.y = Tunables._.ball.radius;
		Ball._.pos = p;
		Ball._.SetVelocity(Vector3.zero);
	}

	[Fact]
	public void APassChosenByTheAIReachesItsReceiver()
	{
		KickedOff(1);
		Captain home = Captain.home;
		PlaceBall(home.team[6].pos + Vector3.right);
		// With the whole other team frozen, only the home side acts.
		Send(home.other, p => true, new Game.Messages.Freeze());
		float start = Platform.gameTime;
		// Requiring aiPassStart after start ignores any pass decided before the ball was placed.
		Until(() => home.finalAIDecision.decision == Player.Action.Pass && home.finalAIDecision.aiPassStart > start, 40);
		AIDecision pass = home.finalAIDecision;
		Assert.NotSame(pass.aiOwner, pass.aiPassReceiver);
		Assert.Same(home, pass.aiPassReceiver.captain);
		// The timeout is the pass's own expected time plus 2 seconds.
		Until(() => Referee._.lastTouch == pass.aiPassReceiver, pass.aiPassTime + 2f);

		// The keeper finds a pass to an outfield team-mate as well.
		Player keeper = home.team[0];
		PlaceBall(keeper.pos + Vector3.forward);
		// Running the search iterator to its end performs the whole search outside a proc; friend
		// must not be spot 0, the keeper's own spot here.
		foreach (object step in AIActionLogic._PassSearch_(keeper, 3f, 20f, 0, 32)) { }
		Assert.True(AIActionLogic.passSearchState.found >= 0);
		Assert.NotEqual(0, AIActionLogic.passSearchState.friend.spot);
	}

	[Fact]
	public void TheNearestInterceptorIsSentToChaseAndTheOthersHold()
	{
		KickedOff(2);
		Captain home = Captain.home;
		Player nearest = home.team[3];
		PlaceBall(nearest.pos + new Vector3(3, 0, 0));
		Send(home.other, p => true, new Game.Messages.Freeze());
		// The away team is frozen and home outfielders are sent to their base state, so only the
		// chase decision moves anyone; exactly one player may chase.
		Send(home, p => !p.isKeeper, new Game.Messages.Player_GoToBaseState());
		Until(() => nearest.amChasing, 2);
		Assert.Equal(new[] { nearest }, home.team.Where(p => p.amChasing));
		Until(() => Master._.currentPossessor == nearest, 3);
	}

	[Fact]
	public void AKeeperStopsAShotAimedInsideThePost()
	{
		KickedOff(3);
		Captain away = Captain.away;
		Player keeper = away.team[0];
		Vector3 goal = away.goalPosition;
		// Starts 16 units from the goal back toward the centre spot and 2 units to the side; the 2
		// seconds before the shot let the keeper get into position.
		PlaceBall(goal - goal.normalized * 16f + new Vector3(2f, 0, 0));
		Send(away, p => !p.isKeeper, new Game.Messages.Freeze());
		Send(away.other, p => !p.isKeeper, new Game.Messages.Freeze());
		Frames(2f);
		int scored = Referee._.scoreHome;
		// The target is 0.4 units inside the post and 0.4 units high, so the keeper must stop it
		// for the score to stay the same.
		Vector3 target = goal + new Vector3(Tunables.goalHalfWidth - 0.4f, 0.4f, 0);
		Ball._.ShootBall(target, Vector3.Distance(target, Ball._.pos) / 26f, Vector3.zero);
		Frames(1.5f);
		Assert.Equal(scored, Referee._.scoreHome);
		Assert.Same(keeper, Referee._.lastTouch);
	}

	[Fact]
	public void TacticalPositionsMirrorWithTheDirectionOfPlay()
	{
		// Fresh Master, Ball and Referee instances stand in for a scene for the position calls
		// below.
		Master._ = new Master();
		Ball._ = new Ball(null);
		Referee._ = new Referee();
		var up = new Captain(Captain.Side.Home, false, true);
		var down = new Captain(Captain.Side.Away, false, false);
		up.other = down;
		down.other = up;
		for (int spot = 0; spot < Tunables.MaxTeamSize; spot++)
			foreach (Captain c in new[] { up, down })
			{
				var platform = new GameObject(c.side + " " + spot).AddComponent<UPlayer>();
				platform.spot = spot;
				c.team.Add(new Player(platform, c, PlayerData.GetDefaultRandomData(spot)));
			}
		// GetNextPlayer walks the team in spot order: null gives spot 0, spot 9 gives spot 10, and
		// spot 10 gives null.
		Assert.Same(up.team[0], up.GetNextPlayer(null));
		Assert.Same(up.team[10], up.GetNextPlayer(up.team[9]));
		Assert.Null(up.GetNextPlayer(up.team[10]));

		// The same play seen from the other end: x and z turned over.
		var flip = new Vector3(-1, 1, -1);
		Vector3 ball = new Vector3(12, 0.11f, -20), exit = new Vector3(-20, 0, -Tunables.pitchLength);
		for (int spot = 0; spot < Tunables.MaxTeamSize; spot++)
		{
			Player u = up.team[spot], d = down.team[spot];
			Ball._.pos = ball;
			Referee._.setPlayBallPosition = exit;
			Vector3 pu = up.GetTacticalPosition(u), ku = up.GetTacticalPosition_KickOff(u), gu = up.GetTacticalPosition_GoalKick(u);
			// The ball and the set-play position are mirrored before the down team is asked, so
			// both captains see the same situation from opposite ends.
			Ball._.pos = Vector3.Scale(ball, flip);
			Referee._.setPlayBallPosition = Vector3.Scale(exit, flip);
			Near(Vector3.Scale(pu, flip), down.GetTacticalPosition(d));
			Near(Vector3.Scale(ku, flip), down.GetTacticalPosition_KickOff(d));
			Near(Vector3.Scale(gu, flip), down.GetTacticalPosition_GoalKick(d));
			// Kick-off: in its own half, outside the centre circle; goal kick: outside that area.
			Assert.True(ku.z < 0 && (spot == 0 || ku.magnitude > Tunables.centerCircleRadius), spot + ": " + ku);
			Assert.True(spot == 0 || !Master.WithinPenaltyArea(gu, false), spot + ": " + gu);
		}
	}

	static void Near(Vector3 expected, Vector3 actual)
	{
		// Mirrored positions are compared within 1e-4 to allow for float rounding.
		Assert.True(Vector3.Distance(expected, actual) < 1e-4f, "expected " + expected + ", got " + actual);
	}

	[Fact]
	public void TheJoystickPlayerIsClearedOnlyByItself()
	{
		var c = new Captain(Captain.Side.Home, true, true);
		var platform = new GameObject("p").AddComponent<UPlayer>();
		var a = new Player(platform, c, PlayerData.GetDefaultRandomData(1));
		var b = new Player(platform, c, PlayerData.GetDefaultRandomData(2));
		c.SetJoyPlayer(a, false);
		// Clearing with a player who is not the joystick player leaves the joystick player as it
		// is.
		c.ClearJoyPlayer(b, false);
		Assert.Same(a, c.joyPlayer);
		c.ClearJoyPlayer(a, false);
		Assert.Null(c.joyPlayer);
	}
}
