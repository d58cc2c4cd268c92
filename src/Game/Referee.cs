/*
 * Drives a whole match as one procedure: line-up, two halves each opened by a kick-off, an
 * optional penalty shootout, then full time. During open play it compares the ball's position
 * before and after each step, and branches into a ball-out, foul or keeper-holding restart; each
 * restart yields back into the open-play loop once its set play has started. Message handlers set
 * the timeUp, go and fouler flags that these loops poll. Every restart places the ball and hands
 * out roles through Role, which collects players in parked, and ends in _Start_, which releases
 * them and ends the stoppage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TimeUp = global::Messages.TimeUp;
using EventMessage = global::Messages.EventMessage;

namespace Game
{
	/// <summary>
	/// Runs the match and keeps the touch records. Every restart follows one protocol: place the
	/// ball, send each player its role, wait until they are in place, GameFlow_StartSetPlay to the
	/// taker, wait for Referee_Go (at a kick-off, for the kick-off pass), then Player_GoToBaseState
	/// to the players their roles parked.
	/// </summary>
	public class Referee : ProcThread
	{
		/// <summary>
		/// Set by the constructor, so the most recently built Referee is the one both static
		/// accessors return.
		/// </summary>
		public static Referee _;
		public static Referee instance { get { return _; } }

		public class Touch
		{
			public Player player;
			public Vector3 pos;
			public float time;
		}

		/// <summary>
		/// The current restart's ball position, except for a goal kick, where it holds the point at
		/// which the ball went out; kick-offs reset it to the centre.
		/// </summary>
		public Vector3 setPlayBallPosition;
		public Player lastTouch;
		public float lastTouchTime;
		/// <summary>
		/// Only deliberate touches update this, so a deflection or save leaves it on the last kick
		/// or throw; _Goal_ uses it to credit the scorer.
		/// </summary>
		public Touch lastDeliberateTouch = new Touch();
		public int scoreHome, scoreAway;
		public Captain.Side lastGoalSide;
		public bool celebrations;
		public bool penaltyShootout;
		public bool matchOver;
		public int penaltiesHome, penaltiesAway, penaltiesAttemptsHome, penaltiesAttemptsAway;
		public EventMessage lastEvent;

		/// <summary>
		/// go is set by Referee_Go and cleared when each _Start_ begins; timeUp is set by TimeUp
		/// and cleared when _OpenPlay_ ends.
		/// </summary>
		bool timeUp, go;
		/// <summary>
		/// Game time at which the current _Start_ began, so the kick-off check ignores touches made
		/// before it.
		/// </summary>
		float setPlayStart;
		/// <summary>
		/// The first slide-tackle offender reported since the last clear; ?? keeps that first one
		/// until _OpenPlay_ or _Start_ resets it, and _OpenPlay_ turns it into a foul.
		/// </summary>
		Player fouler;
		/// <summary>
		/// Players who were given a role and must be sent to a base state once the set play starts;
		/// it is cleared before each restart hands out roles.
		/// </summary>
		readonly List<Player> parked = new List<Player>();

		public Referee()
		{
			_ = this;
			AddProc(_Match_());
		}

		public void StepUpdate()
		{
			ProcExec();
		}

		/// <summary> deliberate: a kick or a throw, which lastDeliberateTouch records with its place. </summary>
		public void SetLastTouch(Player p, bool deliberate = true, bool b = true)
		{
			// Every touch updates lastTouch and its time; deliberate touches also record the
			// player's position at the moment of the touch.
			lastTouch = p;
			lastTouchTime = Platform.gameTime;
			if (deliberate)
			{
				lastDeliberateTouch.player = p;
				lastDeliberateTouch.pos = p.pos;
				lastDeliberateTouch.time = Platform.gameTime;
			}
		}

		public bool MyTeamHasLastTouch(Player p)
		{
			// False before anyone has touched the ball, so at that point neither team counts as
			// having the last touch.
			return lastTouch != null && lastTouch.captain == p.captain;
		}

		public void InformOfShot()
		{
			Commentary(lastTouch.data.fullName + " shoots");
		}

		/// <summary> The shot's flight is settled: it is judged by where its path leaves the pitch. </summary>
		public void InformOfAftertouchEnd()
		{
			Vector3 c = Ball._.predictedExitBounds;
			// On target needs a positive predicted exit time, an exit at or beyond a goal line,
			// and a point inside the goal frame as InGoal defines it.
			Commentary(Ball._.predictedExitBoundsTime > 0 && Mathf.Abs(c.z) >= Tunables.pitchLength && InGoal(c) ? "On target" : "Off target");
		}

		IEnumerable _Match_()
		{
			// The handlers only record flags and the last event; the procedures below poll them.
			On(typeof(TimeUp), m => { timeUp = true; return true; });
			On(typeof(EventMessage), m => { lastEvent = (EventMessage)m; return true; });
			On(typeof(Messages.Referee_Go), m => { go = true; return true; });
			// _Slide_ tells the referee of a tackle that took the player, not the ball.
			On(typeof(Messages.SlideTackled), m => { fouler = fouler ?? m.sender as Player; return true; });
			yield return initialised;

			SendAll(p => new Messages.GameFlow_LineUp());
			yield return _InPlace_();
			// Home kicks off the first half and away the second; ends swap only after the first
			// half, and the clock starts only on these two kick-offs.
			for (int half = 0; half < 2; half++)
			{
				SendAll(p => new Messages.GameFlow_TeleportToTacPosition { kickoffPos = true });
				yield return _Pause_(0.5f);
				yield return _KickOff_(half == 0 ? Captain.home : Captain.away, true);
				yield return _OpenPlay_();
				if (half == 0)
				{
					yield return _Whistle_(EndTimeScreen.MessageScreenTypes.halfTime, "Half time", true);
					SwapEnds();
				}
			}
			// A shootout follows only a level score, and only when configured.
			if (scoreHome == scoreAway && Configuration.penaltyShootout)
				yield return _Shootout_();
			// In net play the final score is reported before the full-time whistle and screen.
			if (Configuration.netPlay)
				MatchStarter.FullTime(scoreHome, scoreAway);
			yield return _Whistle_(EndTimeScreen.MessageScreenTypes.fullTime, "Full time", false);
			SendAll(p => new Messages.GameFlow_LeavePitch());
			matchOver = true;
			yield return _DoNothing_();
		}

		/// <summary> Watches the ball until the time is up. </summary>
		IEnumerable _OpenPlay_()
		{
			yield return immediate;
			// A tackle made before open play resumed is not punished.
			fouler = null;
			while (true)
			{
				// The positions before and after the yield bracket one step, which _BallOut_ needs
				// to find where the ball crossed a line.
				Vector3 from = Ball._.pos;
				yield return null;
				if (timeUp)
					break;
				Player possessor = Master._.currentPossessor;
				// Checked in this order: ball out, then a foul, then a keeper holding the ball
				// still off the ground.
				if (Ball._.OffPitch())
					yield return _BallOut_(from, Ball._.pos);
				else if (fouler != null)
					yield return _Foul_(fouler);
				else if (possessor != null && possessor.spot == 0 && Held())
					yield return _KeeperHasBall_(possessor);
			}
			// Cleared so that the next half's open play does not end at once.
			timeUp = false;
		}

		IEnumerable _BallOut_(Vector3 from, Vector3 to)
		{
			yield return immediate;
			Vector3 c;
			// A touchline exit gives a throw-in to the side that did not touch last, or to home if
			// nobody has touched; the spot is on the exit's touchline, with z kept 1 unit inside
			// each goal line.
			if (!Exit(from, to, out c))
			{
				Captain team = lastTouch == null ? Captain.home : lastTouch.captain.other;
				yield return _ThrowIn_(team, new Vector3(Mathf.Sign(c.x) * Tunables.pitchWidth, 0, Mathf.Clamp(c.z, 1 - Tunables.pitchLength, Tunables.pitchLength - 1)));
				yield break;
			}
			// The defenders are the side whose goal lies at the exit's end: with home's goal at
			// negative z and an exit at negative z, home defends.
			Captain defending = Captain.home.goalPosition.z * c.z > 0 ? Captain.home : Captain.away;
			// A point inside the goal frame is a goal for the attackers; otherwise it is a corner
			// if the defenders touched last, else a goal kick.
			if (InGoal(c))
				yield return _Goal_(defending.other);
			else if (lastTouch != null && lastTouch.captain == defending)
				yield return _Corner_(defending.other, new Vector3(Mathf.Sign(c.x) * Tunables.pitchWidth, 0, Mathf.Sign(c.z) * Tunables.pitchLength));
			else
				yield return _GoalKick_(defending, c);
		}

		/// <summary>
		/// Where the ball, moving from a to b in one step, left the pitch; true when over a goal line.
		/// </summary>
		static bool Exit(Vector3 a, Vector3 b, out Vector3 c)
		{
			// The bounds are widened by the ball radius, so the ball counts as out only once it is
			// fully over a line.
			float r = Tunables._.ball.radius, X = Tunables.pitchWidth + r, Z = Tunables.pitchLength + r;
			// fx and fz are the fractions of the step at which each line is crossed, or 2 when it
			// is not; for example, X = 35, a.x = 34 and b.x = 36 give fx = 0.5.
			float fx = Mathf.Abs(b.x) > X ? Cross(a.x, b.x, X) : 2f;
			float fz = Mathf.Abs(b.z) > Z ? Cross(a.z, b.z, Z) : 2f;
			// The earlier crossing gives the exit point; if neither line is crossed, both values
			// are 2 and c equals b.
			c = Vector3.Lerp(a, b, Mathf.Min(Mathf.Min(fx, fz), 1f));
			// A tie, such as crossing exactly at a corner, counts as the goal line.
			return fz <= fx;
		}

		static float Cross(float a, float b, float edge)
		{
			// The fraction of the way from a to b at which the coordinate reaches the edge on b's
			// side, clamped to 0..1; equal ends give 0 instead of dividing by zero.
			return a == b ? 0 : Mathf.Clamp01((Mathf.Sign(b) * edge - a) / (b - a));
		}

		static bool InGoal(Vector3 c)
		{
			// Only x and height are tested, so the caller must already know that the point lies on
			// a goal line.
			return Mathf.Abs(c.x) < Tunables.goalHalfWidth && c.y < Tunables.goalHeight;
		}

		IEnumerable _Goal_(Captain scoring)
		{
			// The clock stops for the goal and celebration; the next kick-off's _Start_ ends the
			// stoppage.
			Clock._.StoppageBegin();
			if (scoring == Captain.home) scoreHome++; else scoreAway++;
			lastGoalSide = scoring.side;
			celebrations = true;
			Player scorer = lastTouch;
			// A touch that was not deliberate by the conceding side (a deflection, a save) leaves the
			// goal to the last deliberate touch.
			if (scorer != null && scorer.captain != scoring && lastDeliberateTouch.player != scorer)
				scorer = lastDeliberateTouch.player;
			// An own goal means the credited player is on the conceding side; in that case the
			// scoring side's outfield players get the own-goal celebration and its keeper the
			// ordinary one.
			bool own = scorer != null && scorer.captain != scoring;
			Commentary("GOAL! " + scoring.side + " " + scoreHome + "-" + scoreAway + (scorer == null ? "" : (own ? ": own goal by " : ": ") + scorer.data.fullName));
			Master._.ClearAnyPossessorAndNotify();
			foreach (var p in scoring.team)
				SendMessage(p, own && p.spot != 0 ? new Messages.Player_OwnGoalCelebrate() : p == scorer ? new Messages.Player_GoalScorer() : (ProcMessage)new Messages.Player_Celebrate());
			foreach (var p in scoring.other.team)
				SendMessage(p, new Messages.Player_GoalLoss());
			yield return initialised;
			yield return _Pause_(3f);
			bool replayed = false;
			// The kick-off waits until the replay reports through its callback that it has
			// finished.
			UGameRecorder._.StartReplay(() => replayed = true);
			while (!replayed)
				yield return null;
			// The side that conceded restarts, without restarting the clock.
			yield return _KickOff_(scoring.other, false);
		}

		IEnumerable _KickOff_(Captain kicking, bool startClock)
		{
			yield return immediate;
			setPlayBallPosition = Vector3.zero;
			PlaceBall(Vector3.zero);
			// The two outfield players whose kick-off positions are nearest the centre become
			// kicker and receiver; everyone else on both sides is parked.
			var order = Outfield(kicking).OrderBy(p => kicking.GetTacticalPosition_KickOff(p).sqrMagnitude).ToList();
			Player kicker = order[0], receiver = order[1];
			parked.Clear();
			foreach (var p in kicking.team)
				Role(p, p == kicker ? new Messages.GameFlow_KickOffTaker { receiver = receiver }
					: p == receiver ? new Messages.GameFlow_KickOffReceiver { kicker = kicker }
					: (ProcMessage)new Messages.GameFlow_TakeKickOff(), p != kicker && p != receiver);
			foreach (var p in kicking.other.team)
				Role(p, new Messages.GameFlow_DefendKickOff(), true);
			yield return _InPlace_();
			if (startClock)
				Clock._.StartClock(Configuration.halfLength);
			Commentary("Kick-off " + kicking.side);
			// The kick-off has started once the kicker touches the ball after this _Start_ began;
			// Referee_Go alone does not count here.
			yield return _Start_(kicker, () => lastTouch == kicker && lastTouchTime >= setPlayStart);
			celebrations = false;
		}

		IEnumerable _ThrowIn_(Captain team, Vector3 spot)
		{
			yield return _Stoppage_("Throw-in " + team.side);
			setPlayBallPosition = spot;
			// The throwing side's outfield player nearest the spot takes the throw.
			yield return _SetPlay_(team, spot, Nearest(Outfield(team), spot), new Messages.GameFlow_TakeThrowIn(),
				() => new Messages.GameFlow_SupportThrowIn(), () => new Messages.GameFlow_DefendThrowIn());
		}

		IEnumerable _Corner_(Captain team, Vector3 corner)
		{
			yield return _Stoppage_("Corner " + team.side);
			setPlayBallPosition = corner;
			yield return _SetPlay_(team, corner, Nearest(Outfield(team), corner), new Messages.GameFlow_TakeCorner(),
				() => new Messages.GameFlow_SupportCorner(), () => new Messages.GameFlow_DefendCorner());
		}

		IEnumerable _GoalKick_(Captain team, Vector3 exit)
		{
			yield return _Stoppage_("Goal kick " + team.side);
			setPlayBallPosition = exit;
			// Where _SetGoalKick_ takes it from.
			var spot = new Vector3(exit.x < 0 ? 8.5f : -8.5f, 0, Mathf.Sign(exit.z) * (Tunables.pitchLength - 0.5f));
			// The keeper takes it from a spot 8.5 units out on the side opposite the exit's x (an
			// exit at x = 0 gives -8.5), half a unit inside the goal line at the exit's end.
			yield return _SetPlay_(team, spot, Keeper(team), new Messages.GameFlow_TakeSetGoalKick(),
				() => new Messages.GameFlow_SupportSetPlayKick { kickType = Bridge.SetPlayKicks.GoalKick, kickPos = spot }, () => new Messages.GameFlow_DefendGoalKick());
		}

		/// <summary> A throw-in, corner or goal kick: the taker's side takes or supports, the other defends. </summary>
		IEnumerable _SetPlay_(Captain team, Vector3 ball, Player taker, ProcMessage take, Func<ProcMessage> support, Func<ProcMessage> defend)
		{
			yield return immediate;
			PlaceBall(ball);
			parked.Clear();
			foreach (var p in team.team)
				Role(p, p == taker ? take : support(), p != taker);
			foreach (var p in team.other.team)
				Role(p, defend(), true);
			yield return _InPlace_();
			// Throw-ins, corners and goal kicks start only when Referee_Go arrives.
			yield return _Start_(taker, () => go);
		}

		IEnumerable _Foul_(Player offender)
		{
			Captain team = offender.captain.other;
			Vector3 at = offender.pos;
			// Whether the foul is a penalty depends on where the offender stands relative to their
			// own penalty area.
			bool penalty = Master.WithinPenaltyArea(at, offender.captain.goalPosition.z > 0);
			// Time lost to goals and fouls is added on.
			Clock._.StoppageBegin();
			yield return _Stoppage_((penalty ? "Penalty " : "Free kick ") + team.side);
			// A free kick adds 1 point and a penalty 2, and each multiple of three brings a
			// caution: with no caution yet, a free kick then a penalty reach 3 and book the
			// player, and the next booking needs 6.
			offender.foulPoints += penalty ? 2 : 1;
			if (offender.foulPoints >= 3 * (offender.cautions + 1))
			{
				offender.cautions++;
				SendMessage(offender, new Messages.GameFlow_ReceiveBooking());
				Commentary("Booked: " + offender.data.fullName + " (" + offender.captain.side + ")");
			}
			// A penalty is taken 11 units in front of the offender's goal line; a free kick is
			// taken where the foul happened, kept 1 unit inside the lines.
			Vector3 spot = penalty ? new Vector3(0, 0, Mathf.Sign(offender.captain.goalPosition.z) * (Tunables.pitchLength - 11f))
				: new Vector3(Mathf.Clamp(at.x, 1 - Tunables.pitchWidth, Tunables.pitchWidth - 1), 0, Mathf.Clamp(at.z, 1 - Tunables.pitchLength, Tunables.pitchLength - 1));
			// The fouled side's outfield player nearest the spot takes the kick.
			yield return _SetPlayKick_(team, penalty ? Bridge.SetPlayKicks.PenaltyKick : Bridge.SetPlayKicks.FreeKick, spot, Nearest(Outfield(team), spot));
		}

		/// <summary> A free kick, penalty or shootout kick; a free kick near goal gets a wall. </summary>
		IEnumerable _SetPlayKick_(Captain team, Bridge.SetPlayKicks kick, Vector3 spot, Player taker)
		{
			yield return immediate;
			// In a shootout nobody is parked, so no one is sent to a base state when the kick
			// starts.
			bool shootout = kick == Bridge.SetPlayKicks.PenaltyShootoutKick;
			setPlayBallPosition = spot;
			PlaceBall(spot);
			parked.Clear();
			foreach (var p in team.team)
			{
				// In a shootout the kicking side's keeper stays in its goal.
				if (shootout && p.spot == 0) continue;
				Role(p, p == taker ? new Messages.GameFlow_TakeSetPlayKick { kickType = kick, kickPos = spot }
					: (ProcMessage)new Messages.GameFlow_SupportSetPlayKick { kickType = kick, kickPos = spot }, !shootout && p != taker);
			}
			Captain defending = team.other;
			var wall = new List<Player>();
			Vector3 toGoal = defending.goalPosition - spot;
			Vector3 wallPos = spot + toGoal.normalized * Tunables.wallDistanceFromKicker;
			// There is a wall only for a free kick less than 30 units from goal; it is made of the
			// three defending outfield players nearest a point wallDistanceFromKicker along the
			// line to goal.
			if (kick == Bridge.SetPlayKicks.FreeKick && toGoal.magnitude < 30f)
				wall = Outfield(defending).OrderBy(p => Vector3.Distance(p.pos, wallPos)).Take(3).ToList();
			Vector3 side = Vector3.Cross(Vector3.up, toGoal).normalized * 0.8f;
			// Members alternate around the leader in 0.8-unit steps: i = 1 stands one step to one
			// side, i = 2 one step to the other.
			Func<int, Vector3> offset = i => side * ((i + 1) / 2) * (i % 2 == 1 ? 1 : -1);
			foreach (var p in defending.team)
			{
				int i = wall.IndexOf(p);
				// The first member leads and holds the full list, the others join at their
				// offsets, and the rest defend the kick; the keeper is never parked.
				Role(p, i == 0 ? new Messages.GameFlow_LeadWall { kickPos = spot, wallMembers = wall }
					: i > 0 ? new Messages.GameFlow_JoinWall { wallLeader = wall[0], offset = offset(i) }
					: (ProcMessage)new Messages.GameFlow_DefendSetPlayKick { kickType = kick, kickPos = spot }, !shootout && p.spot != 0);
			}
			// The wall's runs can be interrupted, so it is in place when it stands at its spots.
			yield return _InPlace_(() => wall.Select((p, i) => Vector3x.DistanceZeroY(p.pos, i == 0 ? wallPos : wall[0].pos + offset(i))).All(d => d < 1f));
			yield return _Start_(taker, () => go);
		}

		// A held ball stands still off the ground (Ball.BallHeld).
		static bool Held()
		{
			// The ball counts as held when its velocity is zero and it sits more than 0.01 above
			// its radius.
			return Ball._.vel == Vector3.zero && Ball._.pos.y > Tunables._.ball.radius + 0.01f;
		}

		IEnumerable _KeeperHasBall_(Player keeper)
		{
			parked.Clear();
			foreach (var c in Teams())
				foreach (var p in Outfield(c))
					Role(p, new Messages.GameFlow_TacticalPositionInSetPlay(), true);
			yield return initialised;
			yield return _Pause_(1.5f);
			// Play resumes on Referee_Go or as soon as the keeper no longer has possession.
			yield return _Start_(keeper, () => go || Master._.currentPossessor != keeper);
		}

		/// <summary> Ends play: the players stop where they are. </summary>
		IEnumerable _Stoppage_(string text)
		{
			Commentary(text);
			SendAll(p => new Messages.GameFlow_StopTactical());
			yield return initialised;
			yield return _Pause_(1f);
		}

		/// <summary> Waits until the players' run-ups (uninterruptible) have ended. </summary>
		IEnumerable _InPlace_(Func<bool> placed = null)
		{
			yield return initialised;
			float start = Platform.gameTime;
			// Waits at least 0.5 s and at most 20 s; in between, it ends once every player on both
			// sides is interruptible and the placed check, if one was given, holds.
			while (Platform.gameTime - start < 0.5f || (!(Teams().All(c => c.team.All(p => p.interruptible)) && (placed == null || placed())) && Platform.gameTime - start < 20f))
				yield return null;
		}

		/// <summary>
		/// Starts the set play (again each second, for a taker still on its way) until it has
		/// started, then releases the parked players.
		/// </summary>
		IEnumerable _Start_(Player taker, Func<bool> started)
		{
			yield return immediate;
			go = false;
			setPlayStart = Platform.gameTime;
			// Starting at -1 sends the first StartSetPlay on the first pass; after that it is
			// resent at most once a second until started reports true.
			float sent = -1f;
			while (!started())
			{
				if (Platform.gameTime - sent >= 1f)
				{
					SendMessage(taker, new Messages.GameFlow_StartSetPlay());
					sent = Platform.gameTime;
				}
				yield return null;
			}
			// An AI wall leader only leaves through the base state.
			foreach (var p in parked)
				SendMessage(p, p.inWall && !p.captain.isHuman ? new Messages.Player_GoToBaseJoystickControl() : (ProcMessage)new Messages.Player_GoToBaseState());
			parked.Clear();
			// This ends the stoppage begun by a goal or foul, and any tackle reported before the
			// restart is forgotten.
			Clock._.StoppageEnd();
			fouler = null;
		}

		IEnumerable _Whistle_(EndTimeScreen.MessageScreenTypes type, string text, bool again)
		{
			Commentary(text + " " + scoreHome + "-" + scoreAway + (penaltyShootout ? ", penalties " + penaltiesHome + "-" + penaltiesAway : ""));
			Master._.ClearAnyPossessorAndNotify();
			SendAll(p => new Messages.GameFlow_Stop());
			yield return initialised;
			yield return _Pause_(2f);
			// Without a HUD the whistle ends after the pause, with no screen to wait for.
			if (GameHUD._ == null)
				yield break;
			bool done = false;
			GameHUD._.ShowMatchFlowScreen(true, type, () => done = true);
			while (!done)
				yield return null;
			// Between halves the screen is called again with false once it has been dismissed; at
			// full time it is left as it is.
			if (again)
				GameHUD._.ShowMatchFlowScreen(false, type, null);
		}

		static void SwapEnds()
		{
			foreach (var c in Teams())
			{
				// Each side changes ends by negating z in its goal and target positions.
				c.playUpwards = !c.playUpwards;
				c.targetGoalPosition = Vector3.Scale(c.targetGoalPosition, new Vector3(1, 1, -1));
				c.goalPosition = Vector3.Scale(c.goalPosition, new Vector3(1, 1, -1));
			}
		}

		/// <summary>
		/// Home and away take turns, each at the goal it attacks, until one side cannot be caught:
		/// five kicks each, then sudden death.
		/// </summary>
		IEnumerable _Shootout_()
		{
			yield return immediate;
			penaltyShootout = true;
			Commentary("Penalty shootout");
			Master._.ClearAnyPossessorAndNotify();
			SendAll(p => new Messages.GameFlow_Stop());
			yield return _Pause_(2f);
			// The decision is checked before every kick, so the loop stops right after the kick
			// that settles it.
			for (int turn = 0; !ShootoutDecided(); turn++)
			{
				Captain team = turn % 2 == 0 ? Captain.home : Captain.away;
				// Takers rotate in order of descending spot: turns 0 and 1 use each side's first
				// taker, turns 2 and 3 the second, and so on, wrapping after the last.
				var takers = Outfield(team).OrderByDescending(p => p.spot).ToList();
				// The spot is 11 units in front of the goal the kicking side attacks.
				var spot = new Vector3(0, 0, Mathf.Sign(team.targetGoalPosition.z) * (Tunables.pitchLength - 11f));
				yield return _SetPlayKick_(team, Bridge.SetPlayKicks.PenaltyShootoutKick, spot, takers[(turn / 2) % takers.Count]);
				if (team == Captain.home) penaltiesAttemptsHome++; else penaltiesAttemptsAway++;
				bool scored = false;
				// Each kick is watched for up to 6 seconds; after 0.5 s, possession by anyone or a
				// speed below 0.5 (0.25 squared) ends it as a miss.
				for (float start = Platform.gameTime; Platform.gameTime - start < 6f; )
				{
					Vector3 from = Ball._.pos, c;
					yield return null;
					if (Ball._.OffPitch())
					{
						// A kick scores only if the ball leaves over a goal line inside the goal
						// frame.
						scored = Exit(from, Ball._.pos, out c) && InGoal(c);
						break;
					}
					// Saved, or stopped short.
					if (Platform.gameTime - start > 0.5f && (Master._.currentPossessor != null || Ball._.vel.sqrMagnitude < 0.25f))
						break;
				}
				if (scored && team == Captain.home) penaltiesHome++;
				if (scored && team == Captain.away) penaltiesAway++;
				Commentary((scored ? "Scored " : "Missed ") + team.side + " " + penaltiesHome + "-" + penaltiesAway);
				Master._.ClearAnyPossessorAndNotify();
				SendAll(p => new Messages.GameFlow_Stop());
				yield return _Pause_(1.5f);
			}
		}

		bool ShootoutDecided()
		{
			int h = penaltiesHome, a = penaltiesAway, nh = penaltiesAttemptsHome, na = penaltiesAttemptsAway;
			// Before both sides have taken five kicks, it is decided when one side's goals plus
			// its remaining kicks cannot reach the other's score: home 3 from 3 against away 0
			// from 3 gives 0 + 2 < 3. After that, only equal attempts with different scores decide
			// it.
			if (nh < 5 || na < 5)
				return h + 5 - nh < a || a + 5 - na < h;
			return nh == na && h != a;
		}

		void PlaceBall(Vector3 p)
		{
			Master._.ClearAnyPossessorAndNotify();
			// Setting y to the radius rests the ball on the ground; velocity, swerve and spin are
			// zeroed so it stays where it was placed.
			p.y = Tunables._.ball.radius;
			Ball._.pos = p;
			Ball._.SetVelocity(Vector3.zero);
			Ball._.SetSwerve(Vector3.zero);
			Ball._.angularPhysics.angularVelocity = Vector3.zero;
		}

		void Role(Player p, ProcMessage m, bool park)
		{
			SendMessage(p, m);
			if (park)
				parked.Add(p);
		}

		void SendAll(Func<Player, ProcMessage> make)
		{
			foreach (var c in Teams())
				foreach (var p in c.team)
					SendMessage(p, make(p));
		}

		static void Commentary(string text)
		{
			if (GameHUD._ != null)
				GameHUD._.SetCommentaryMessage(text, 3f);
		}

		static Captain[] Teams()
		{
			return new[] { Captain.home, Captain.away };
		}

		static IEnumerable<Player> Outfield(Captain c)
		{
			// The keeper is the player at spot 0; all others are outfield.
			return c.team.Where(p => p.spot != 0);
		}

		static Player Keeper(Captain c)
		{
			return c.team.Find(p => p.spot == 0);
		}

		static Player Nearest(IEnumerable<Player> players, Vector3 at)
		{
			// Ties go to the player earlier in team order, since OrderBy is stable.
			return players.OrderBy(p => Vector3.Distance(p.pos, at)).First();
		}
	}
}
