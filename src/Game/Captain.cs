using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// A team: its players (team[0] the keeper), its ends, its tactic and formation, and in open
	/// play the choice of the one player who chases the ball: the best interceptor among the
	/// outfield players idle in their base state, while the team does not have the ball.
	/// </summary>
	public class Captain : ProcThread
	{
		public static Captain home, away;

		public enum Side { Home, Away }

		public Side side;
		public Captain other;
		public List<Player> team = new List<Player>();
		public bool isHuman;
		public bool noPlayers;
		public bool playUpwards;
		public bool passInProgress;
		public bool requestFriendlyStatus;
		/// <summary> The goal this team attacks, on its goal line; goalPosition is its own. </summary>
		public Vector3 targetGoalPosition;
		public Vector3 goalPosition;
		public Vector3 tacticalPositionOffset { get; set; }
		public Tactic tactic = new Tactic(TacticID.Balanced);
		public Input input;

		public AIDecision lastAIDecision;
		public AIDecision finalAIDecision;
		public float lastAIDecisionTime;
		public int lastAIDecisionFrame;

		public Player joyPlayer;
		public bool joyLocked;
		public bool arpaActive;
		/// <summary> The team's shortest intercept time; MaxValue when no player can reach the ball. </summary>
		public float bestInterceptTime = float.MaxValue;

		readonly List<Player> chasers = new List<Player>();
		float chaseStart;
		Player kicker;
		float kickTime = -1f;
		float tacticHold, tacticFeedback;

		public Captain(Side side, bool isHuman, bool playUpwards)
		{
			this.side = side;
			this.isHuman = isHuman;
			this.playUpwards = playUpwards;
			targetGoalPosition = new Vector3(0, 0, playUpwards ? Tunables.pitchLength : -Tunables.pitchLength);
			goalPosition = -targetGoalPosition;
			input = new Input(isHuman ? new LocalController(side == Side.Home ? InputSource.Player1 : InputSource.Player2) : null);
			AddProc(_Base_());
		}

		public void StepUpdate()
		{
			ProcExec();
		}

		IEnumerable _Base_()
		{
			// A kicker does not chase its own kick at once.
			On(typeof(Messages.KickedBall), m => { kicker = m.sender as Player; kickTime = Platform.gameTime; return true; });
			On(typeof(Messages.IAmChasingBall), m => true);
			yield return initialised;
			while (Loop())
			{
				if (isHuman)
					HumanControl();
				ChooseChaser();
				yield return null;
			}
		}

		void ChooseChaser()
		{
			bestInterceptTime = float.MaxValue;
			foreach (Player p in team)
				if (p.interceptTime >= 0 && p.interceptTime < bestInterceptTime)
					bestInterceptTime = p.interceptTime;

			Player owner = Master._.currentPossessor;
			// In open play (most outfield players idle) the keeper is sent to its open-play state, which
			// keeps it and ignores this message.
			Player keeper = team.Find(p => p.isKeeper);
			if (keeper != null && Frame.frameCount % 30 == 0 && keeper != owner && keeper.interruptible && !keeper.busy && team.FindAll(p => p.atBase).Count >= 6)
				SendMessage(keeper, new Messages.Player_GoToBaseState());
			if (owner != null && (owner.captain == this || owner.isKeeper))
			{
				foreach (Player c in chasers)
					if (c != owner)
						SendMessage(c, new Messages.StopChasingBall());
				return;
			}
			if (Ball._.OffPitch())
				return;
			Player best = GetNonChaserByInterceptRank(0, false);
			if (best == null)
				return;
			if (chasers.Count == 0)
				SendMessage(best, new Messages.ChaseBall());
			else if (chasers.Count == 1 && Platform.gameTime - chaseStart > 0.5f && best.interceptTime >= 0 && best.isBetterInterceptor(chasers[0], 0.6f))
				chasers[0].SendMessage(best, new Messages.WillYouChaseBall());
		}

		public Player GetNextPlayer(Player p)
		{
			int i = p == null ? 0 : team.IndexOf(p) + 1;
			return i < team.Count ? team[i] : null;
		}

		/// <summary>
		/// The index-th best interceptor (0 the best) among the players that are not chasing and are
		/// free to be sent; the keeper only with includeKeeper.
		/// </summary>
		public Player GetNonChaserByInterceptRank(int index, bool includeKeeper)
		{
			var free = team.FindAll(p => !chasers.Contains(p) && (p.isKeeper ? includeKeeper : p.atBase) && !p.busy && p.interruptible
				&& p != Master._.currentPossessor && (p != kicker || Platform.gameTime - kickTime > 0.5f));
			foreach (Player p in free)
				p.InterceptCalculation();
			free.Sort((a, b) => InterceptRank(a).CompareTo(InterceptRank(b)));
			return index < free.Count ? free[index] : null;
		}

		static float InterceptRank(Player p)
		{
			if (p.interceptTime < 0)
				return 1000f + p.ballDistance;
			return p.interceptTime + (Master.WithinPitchBounds(p.interceptPosition) ? 0 : 100f);
		}

		public void AddChaser(Player p)
		{
			if (chasers.Contains(p))
				return;
			chasers.Add(p);
			chaseStart = Platform.gameTime;
		}

		public void RemoveChaser(Player p)
		{
			chasers.Remove(p);
		}

		/// <summary>
		/// A human team's buttons: the tactic button held for a second moves to the next tactic, the
		/// pause button pauses the match until its screen is left, the Secondary button turns the
		/// request for a friendly on or off. The free stick goes to the team-mate with the ball, back to
		/// the joystick player whose role has ended, and, while the stick is pushed, to a chaser
		/// (StopARPA) unless a team-mate has the ball.
		/// </summary>
		void HumanControl()
		{
			if (!input.GetButton(InputActions.Tactics))
				tacticHold = 0;
			else if (tacticHold >= 0 && (tacticHold += Platform.fixedDeltaTime) >= 1f)
			{
				tactic = new Tactic((TacticID)(((int)tactic.ID + 1) % Enum.GetValues(typeof(TacticID)).Length));
				tacticHold = -1f;	// until the button is let go
			}
			float f = Mathf.Max(tacticHold, 0);
			if (f != tacticFeedback && GameHUD._ != null)
				GameHUD._.TacticSelectionFeedback(tacticFeedback = f, side == Side.Home);
			if (input.CheckPressed(InputActions.Secondary))
				requestFriendlyStatus = !requestFriendlyStatus;
			if (input.CheckPressed(InputActions.Pause) && GameHUD._ != null && !Global._.GUIMode)
			{
				Pause.SetImmediate(true);
				GameHUD._.ShowPauseScreen(true, () => Pause.SetImmediate(false));
			}

			arpaActive = input.stick[0].dir.magnitude < 0.1f;
			joyLocked = joyPlayer != null && joyPlayer.joyLock;
			if (joyLocked)
				return;
			Player owner = Master._.currentPossessor;
			if (joyPlayer == null && owner != null && owner.captain == this && !owner.isKeeper)
				SetJoyPlayer(owner, false);
			else if (joyPlayer != null && joyPlayer.atBase)
				SendMessage(joyPlayer, new Messages.Player_GoToBaseJoystickControl());
			if (!arpaActive)
				foreach (Player c in chasers)
					if (c == joyPlayer || owner == null || owner.captain != this)
						SendMessage(c, new Messages.StopARPA());
		}

		/// <summary> ARPA runs p after the ball: the stick is left alone and p is a chaser. </summary>
		public bool ARPAActive(Player p) { return arpaActive && chasers.Contains(p); }
		public void SetJoyPlayer(Player p, bool b) { joyPlayer = p; }

		/// <summary> Clears the joystick player if it is p. </summary>
		public void ClearJoyPlayer(Player p, bool b)
		{
			if (joyPlayer == p)
				ClearJoyPlayer(b);
		}

		/// <summary> endControl: the player losing the joystick is told with EndJoystickControl. </summary>
		public void ClearJoyPlayer(bool endControl)
		{
			if (endControl && joyPlayer != null)
				SendMessage(joyPlayer, new Messages.EndJoystickControl());
			joyPlayer = null;
		}

		/// <summary> The team's frame: x to its right and z towards the goal it attacks. </summary>
		float dir { get { return Mathf.Sign(targetGoalPosition.z); } }

		/// <summary>
		/// The formation place for a ball at b: the block follows the ball up and down the pitch
		/// and leans to its side; the keeper stays near its goal.
		/// </summary>
		Vector3 FormationPosition(Player p, Vector3 b)
		{
			float W = Tunables.pitchWidth, L = Tunables.pitchLength;
			float bx = Mathf.Clamp(b.x * dir / W, -1, 1), bz = Mathf.Clamp(b.z * dir / L, -1, 1);
			if (p.isKeeper)
				return goalPosition + new Vector3(Mathf.Clamp(b.x * 0.1f, -2f, 2f), 0, dir * (1.5f + 3f * (bz + 1)));
			Vector2 f = tactic.formation[p.spot];
			float x = Mathf.Clamp(f.x * 0.8f + bx * 0.3f, -0.95f, 0.95f);
			float z = Mathf.Clamp(f.y + bz * 0.55f, -0.9f, 0.9f);
			return new Vector3(x * W * dir, 0, z * L * dir);
		}

		public Vector3 GetTacticalPosition(Player p)
		{
			return FormationPosition(p, Ball._.pos) + (p.isKeeper ? Vector3.zero : tacticalPositionOffset);
		}

		/// <summary>
		/// Every player in its own half outside the centre circle, except, once the taker has the
		/// ball, the taker at the ball and the receiver (the next nearest to the centre) beside it.
		/// </summary>
		public Vector3 GetTacticalPosition_KickOff(Player p)
		{
			Player taker = Master._.currentPossessor;
			if (taker != null && taker.captain == this && !p.isKeeper)
			{
				if (p == taker)
					return new Vector3(0, 0, -0.5f * dir);
				Player receiver = null;
				foreach (Player q in team)
					if (q != taker && !q.isKeeper && (receiver == null || KickOffLayout(q).sqrMagnitude < KickOffLayout(receiver).sqrMagnitude))
						receiver = q;
				if (p == receiver)
					return new Vector3(-3f * dir, 0, -1f * dir);
			}
			return KickOffLayout(p);
		}

		Vector3 KickOffLayout(Player p)
		{
			Vector3 v = FormationPosition(p, Vector3.zero);
			v.z = dir * Mathf.Min(v.z * dir, -1.5f);
			float r = Tunables.centerCircleRadius + 1f;
			if (!p.isKeeper && v.magnitude < r)
				v = v.normalized * r;
			return v;
		}

		/// <summary> The formation for the ball at the goal kick's end, outside that penalty area. </summary>
		public Vector3 GetTacticalPosition_GoalKick(Player p)
		{
			float s = Mathf.Sign(Referee._.setPlayBallPosition.z);
			Vector3 v = FormationPosition(p, new Vector3(0, 0, s * (Tunables.pitchLength - 6f)));
			if (!p.isKeeper && Master.WithinPenaltyArea(v, s > 0))
				v.z = s * (Tunables.pitchLength - Tunables.penaltyAreaLength - 1f);
			return v;
		}
	}
}
