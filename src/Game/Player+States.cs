using System;
using System.Collections;
using UnityEngine;

namespace Game
{
	public partial class Player : Entity
	{
		/// <summary> True while the player idles in its base state, where the captain may send it. </summary>
		public bool atBase;
		public bool aimMarker;
		/// <summary> The last one-shot animation thread this player started. </summary>
		OneShotAnim_Thread animThread;

		new void AddThread(ProcThread t)
		{
			if (t is OneShotAnim_Thread a)
				animThread = a;
			base.AddThread(t);
		}

		/// <summary> In a handler: ends the state the base runs and starts proc (if any) instead. </summary>
		bool Switch(IEnumerable proc)
		{
			TerminateSubProc(true);
			if (proc != null)
				AddProc(proc);
			return true;
		}

		// default state of an outfield player
		public IEnumerable _Base_()
		{
			BallDeflectHandlerIgnore();
			On(typeof(Messages.TacticEditor_SelectArea), m => Switch(_Freeze_()));
			On(typeof(Messages.Freeze), m => { AddProc(_Freeze_()); return true; });
			On(typeof(Messages.Volley), m => true);
			On(typeof(Messages.IAmChasingBall), m => true);
			On(typeof(Messages.KnockedYou), m => true);
			On(typeof(Messages.GameFlow_StartSetPlay), m => true);
			On(typeof(Messages.EndJoystickControl), m => { captain.ClearJoyPlayer(this, false); return true; });
			On(typeof(Messages.Player_GoToBaseJoystickControl), m => Switch(captain.isHuman ? _JoystickControl_(false) : null));
			On(typeof(Messages.Player_GoToBaseState), m => Switch(null));
			On(typeof(Messages.LosePossession), m => Switch(_LostPossesionWait_()));
			On(typeof(Messages.SlideTackled), m => Switch(_Stop_(1f)));
			On(typeof(Messages.Player_GoalScorer), m => Switch(_GoalScorerCelebration_()));
			On(typeof(Messages.Player_Celebrate), m => Switch(_GoalCelebration_()));
			On(typeof(Messages.Player_OwnGoalCelebrate), m => Switch(_OwnGoalCelebration_()));
			On(typeof(Messages.Player_GoalLoss), m => Switch(_Celebration_GoalLoss_()));
			On(typeof(Messages.GameFlow_Stop), m => Switch(_Stop_()));
			On(typeof(Messages.GameFlow_StopTactical), m => Switch(_Stop_()));
			On(typeof(Messages.GameFlow_ReceiveBooking), m => { AddProc(_ReceiveBooking_()); return true; });
			// The captain's requests count only while idle: a role may have come in since it asked.
			On(typeof(Messages.ChaseBall), m => !atBase || Switch(_ChaseBall_()));
			On(typeof(Messages.WillYouChaseBall), m =>
			{
				if (!atBase)
					return true;
				SendMessage(m.sender, new Messages.IAmChasingBall());
				return Switch(_ChaseBall_());
			});
			On(typeof(Messages.ReceivePass), m => Switch(captain.isHuman ? _ReceivePass_() : _InPossessionAI_(true)));
			On(typeof(Messages.GameFlow_LineUp), m => Switch(_LineUp_()));
			On(typeof(Messages.GameFlow_LeavePitch), m => Switch(_LeavePitch_()));
			On(typeof(Messages.GameFlow_TeleportToTacPosition), m => Switch(_TeleportToTacPosition_(((Messages.GameFlow_TeleportToTacPosition)m).kickoffPos)));
			On(typeof(Messages.GameFlow_TacticalPositionInSetPlay), m => Switch(_RunToTacticalPositionInSetPlay_()));
			On(typeof(Messages.GameFlow_TakeKickOff), m => Switch(_RunToKickOffPosition_()));
			On(typeof(Messages.GameFlow_DefendKickOff), m => Switch(_RunToKickOffPosition_()));
			On(typeof(Messages.GameFlow_KickOffTaker), m => Switch(_TakeKickOffOnGo_(((Messages.GameFlow_KickOffTaker)m).receiver)));
			On(typeof(Messages.GameFlow_KickOffReceiver), m => Switch(_WaitToReceiveKickOff_(((Messages.GameFlow_KickOffReceiver)m).kicker)));
			On(typeof(Messages.GameFlow_TakeThrowIn), m => Switch(_TakeThrowIn_()));
			On(typeof(Messages.GameFlow_SupportThrowIn), m => Switch(_SupportThrowIn_()));
			On(typeof(Messages.GameFlow_DefendThrowIn), m => Switch(_DefendThrowIn_()));
			On(typeof(Messages.GameFlow_TakeCorner), m => Switch(_TakeCorner_()));
			On(typeof(Messages.GameFlow_SupportCorner), m => Switch(_SupportCorner_()));
			On(typeof(Messages.GameFlow_DefendCorner), m => Switch(_DefendCorner_()));
			On(typeof(Messages.GameFlow_TakeSetGoalKick), m => Switch(_SetGoalKick_()));
			On(typeof(Messages.GameFlow_DefendGoalKick), m => Switch(_DefendGoalKick_()));
			On(typeof(Messages.GameFlow_TakeSetPlayKick), m =>
			{
				var k = (Messages.GameFlow_TakeSetPlayKick)m;
				return Switch(_TakeSetPlayKick_(k.kickType, k.kickPos));
			});
			On(typeof(Messages.GameFlow_SupportSetPlayKick), m =>
			{
				var k = (Messages.GameFlow_SupportSetPlayKick)m;
				return Switch(_SupportSetPlayKick_(k.kickType, k.kickPos));
			});
			On(typeof(Messages.GameFlow_DefendSetPlayKick), m =>
			{
				var k = (Messages.GameFlow_DefendSetPlayKick)m;
				return Switch(_DefendSetPlayKick_(k.kickType, k.kickPos));
			});
			On(typeof(Messages.GameFlow_LeadWall), m =>
			{
				var w = (Messages.GameFlow_LeadWall)m;
				return Switch(_LeadWall_(w.kickPos, w.wallMembers));
			});
			On(typeof(Messages.GameFlow_JoinWall), m =>
			{
				var w = (Messages.GameFlow_JoinWall)m;
				return Switch(_JoinWall_(w.wallLeader, w.offset));
			});

			yield return ProcThread.initialised;

			playerPlatform.AnimNormal();
			while (Loop())
			{
				yield return _AtBase_();
			}
		}

		IEnumerable _AtBase_()
		{
			OnExit(() => { atBase = false; return true; });
			atBase = true;
			yield return ProcThread.immediate;
			yield return _RunToTacticalPosition_();
		}

		/// <summary> Stands still for time seconds; for ever when time is negative. </summary>
		public IEnumerable _Stop_(float time = -1f)
		{
			yield return ProcThread.immediate;
			float start = Platform.gameTime;
			while (time < 0 || Platform.gameTime - start < time)
			{
				vel = Vector3.zero;
				yield return null;
			}
		}

		public IEnumerable _KeeperStop_()
		{
			OnExit(() => { playerPlatform.AnimNormal(); return true; });
			yield return ProcThread.initialised;
			playerPlatform.AnimKeeperGuard();
			while (Loop())
			{
				vel = Vector3.zero;
				FaceBall();
				yield return null;
			}
		}

		public IEnumerable _Freeze_()
		{
			bool saveBusy = busy;
			OnExit(() => { busy = saveBusy; return true; });
			busy = true;
			yield return ProcThread.immediate;
			while (Loop())
			{
				vel = Vector3.zero;
				yield return null;
			}
		}

		public IEnumerable _ReceiveBooking_()
		{
			bool saveBusy = busy;
			OnExit(() => { busy = saveBusy; return true; });
			busy = true;
			yield return ProcThread.immediate;
			yield return _Celebration_Cautioned_();
		}

		public IEnumerable _LostPossesionWait_()
		{
			yield return ProcThread.immediate;
			yield return _PauseWait_(0.5f);
		}

		public IEnumerable _LineUp_()
		{
			yield return ProcThread.immediate;
			yield return _URunToPosition_(new Vector3((spot - 5) * 1.5f, 0, Mathf.Sign(captain.goalPosition.z) * 1.5f), -Vector3x.X);
			yield return _DoNothing_();
		}

		public IEnumerable _LeavePitch_()
		{
			yield return ProcThread.immediate;
			yield return _URunToPosition_(new Vector3(Tunables.pitchWidth + 1.5f, 0, Mathf.Sign(captain.goalPosition.z) * (1 + spot)), Vector3x.X);
			yield return _DoNothing_();
		}

		public IEnumerable _TeleportToTacPosition_(bool kickoffPos)
		{
			pos = kickoffPos ? captain.GetTacticalPosition_KickOff(this) : captain.GetTacticalPosition(this);
			vel = Vector3.zero;
			FaceBall();
			yield return ProcThread.initialised;
			yield return _WaitForGo_();
		}

		public IEnumerable _StayAtTacticalPosition_()
		{
			yield return ProcThread.initialised;
			while (Loop())
			{
				RunToTacticalPosition(captain.GetTacticalPosition(this));
				yield return null;
			}
		}

		/// <summary> The keeper guards the middle of its goal; the others mark zones in the area. </summary>
		public IEnumerable _DefendCorner_()
		{
			yield return ProcThread.immediate;
			Vector3 g = captain.goalPosition;
			float s = Mathf.Sign(g.z);
			if (isKeeper)
			{
				yield return _URunToPosition_(g - Vector3x.Z * s * 0.5f + Vector3x.X * Mathf.Sign(Ball._.pos.x) * 0.5f);
				yield return _KeeperStop_();
			}
			else
			{
				Vector3 t = g + new Vector3(((spot - 1) % 5 - 2) * 4f, 0, -s * (5f + (spot - 1) / 5 * 6f));
				yield return _URunToPosition_(t);
				yield return _TrackToPosition_(() => t);
			}
		}

		/// <summary> The keeper stays back; the defenders wait past halfway, the others in the area. </summary>
		public IEnumerable _SupportCorner_()
		{
			yield return ProcThread.immediate;
			Vector3 g = captain.targetGoalPosition;
			float s = Mathf.Sign(g.z);
			Vector3 t = spot < 5 ? new Vector3((spot - 2.5f) * 12f, 0, s * 5f)
				: g + new Vector3((spot - 7.5f) * 3.5f, 0, -s * (6f + spot % 2 * 5f));
			if (isKeeper)
				yield return _StayAtTacticalPosition_();
			else
			{
				yield return _URunToPosition_(t);
				yield return _TrackToPosition_(() => t);
			}
		}

		public IEnumerable _DefendGoalKick_()
		{
			yield return ProcThread.immediate;
			if (isKeeper)
			{
				yield return _SetGoalKick_Prep_();
				yield return _KeeperStop_();
			}
			else
				yield return _RunToGoalKickPosition_();
		}

		/// <summary> An outfield player's place while its own team takes a goal kick. </summary>
		public IEnumerable _TakeGoalKick_()
		{
			yield return ProcThread.immediate;
			yield return _RunToGoalKickPositionInterruptable_();
		}

		public IEnumerable _TakeThrowIn_Prep_()
		{
			OnInterruptableQuery(() => false);
			yield return ProcThread.immediate;
			Vector3 bp = Referee._.setPlayBallPosition;
			yield return _URunToPosition_(bp.ZeroY(), new Vector3(-Mathf.Sign(bp.x), 0, 0));
		}

		public IEnumerable _WaitTillBallHeld_()
		{
			yield return ProcThread.immediate;
			while (!animThread.IsBallHeld() && !animThread.isCompleted)
				yield return null;
		}

		public IEnumerable _WaitTillBallReleased_()
		{
			yield return ProcThread.immediate;
			while (animThread.IsBallHeld())
				yield return null;
		}

		public IEnumerable _WaitForAnimation_()
		{
			yield return ProcThread.immediate;
			yield return animThread._WaitTillComplete_();
		}

		/// <summary> The kick-off receiver meets the pass and plays on; it gives up after 3 s. </summary>
		public IEnumerable _WaitForPassFrom_(Player kicker)
		{
			yield return ProcThread.initialised;
			float start = Platform.gameTime;
			while (Platform.gameTime - start < 3f)
			{
				if (touchingBall)
				{
					ReplaceMyself(captain.isHuman ? _JoystickControl_(false) : _InPossessionAI_(false));
					yield break;
				}
				UpdateInterceptCalculationNow();
				RunTowards(interceptTime > 0 ? interceptPosition : Ball._.pos);
				yield return null;
			}
		}

		public IEnumerable _KeeperReceivePass_()
		{
			OnExit(() => { Master._.ClearPossessor(this); return true; });
			yield return ProcThread.initialised;
			yield return _ReceivePassAI_();
			if (touchingBall && Master._.currentPossessor == this)
				yield return _KeeperCatch_();
			yield return _KeeperChaseBall_();
		}

		/// <summary>
		/// The keeper in its own half: it saves shots on its goal (diving when the ball passes out of
		/// reach), takes loose balls in its area that it reaches first, and otherwise guards the line
		/// from the ball to its goal. It ends when the ball is in the other half.
		/// </summary>
		public IEnumerable _KeeperChaseBall2_()
		{
			OnExit(() => { playerPlatform.AnimNormal(); return true; });
			yield return ProcThread.initialised;
			while (Loop())
			{
				Ball ball = Ball._;
				Vector3 g = captain.goalPosition;
				bool top = g.z > 0;
				if (ball.pos.z * g.z <= 0)
					break;
				Player owner = Master._.currentPossessor;
				bool ours = owner != null && owner.captain == captain;
				Vector3 v = ball.vel;

				if (!ours && ballDistance < 1f && ball.pos.y < 2.3f && Master.WithinPenaltyArea(ball.pos, top)
					&& (v.magnitude < 5f || Vector3.Dot(v.ZeroY(), (pos - ball.pos).ZeroY()) > 0))
				{
					// The faster the ball, the likelier a parry: certain catch up to 16 m/s, none from 32.
					if (Platform.rand() < Mathf.Clamp01((32f - v.magnitude) / 16f))
					{
						yield return _KeeperCatch_();
						continue;
					}
					DeflectBall(ball.pos - pos, 1.4f);
					yield return null;
					continue;
				}

				// A shot: the ball crosses the keeper's line within 1.5 s, between the posts.
				float t = v.z * g.z > 0 && Mathf.Abs(v.z) > 1f ? (pos.z - ball.pos.z) / v.z : -1f;
				if (!ours && t > 0 && t < 1.5f && v.magnitude > 8f)
				{
					Vector3 cross = ball.FuturePosition(t);
					Vector3 atLine = ball.FuturePosition((g.z - ball.pos.z) / v.z);
					if (Mathf.Abs(atLine.x) < Tunables.goalHalfWidth + 1f && atLine.y < Tunables.goalHeight + 0.5f)
					{
						if (Mathf.Abs(cross.x - pos.x) > 0.6f && t < 0.5f)
						{
							yield return _KeeperPanicDive_();
							continue;
						}
						playerPlatform.AnimKeeperGuard();
						StrafeTowardsAndStop(new Vector3(cross.x, 0, pos.z), pace, ball.pos);
						yield return null;
						continue;
					}
				}

				if (owner == null && interceptTime >= 0 && Master.WithinPenaltyArea(interceptPosition, top) && FirstToBall())
				{
					KeeperChaseDownBall();
				}
				else
				{
					Vector3 toBall = (ball.pos - g).ZeroY();
					Vector3 guard = g + toBall.normalized * Mathf.Clamp(toBall.magnitude * 0.12f, 1f, 4f);
					if (RunTowardsAndStop(guard, true, pace * 0.8f) < 0.2f)
					{
						vel = Vector3.zero;
						FaceBall();
					}
				}
				yield return null;
			}
		}

		bool FirstToBall()
		{
			foreach (Captain c in new[] { captain, captain.other })
				foreach (Player p in c.team)
					if (p != this && !isBetterInterceptor(p, 1f))
						return false;
			return true;
		}

		/// <summary>
		/// The keeper takes the ball in its hands and holds it there, possessing it, until someone
		/// else moves it (_KeeperHasBall_ releases it when the set play starts).
		/// </summary>
		IEnumerable _KeeperCatch_()
		{
			Master._.SetPossessor(this, true, true);
			Referee._.SetLastTouch(this, false);
			vel = Vector3.zero;
			var hold = new ProcThread();
			hold.AddProc(_HoldBall_());
			AddThread(hold);
			yield return ProcThread.initialised;
			yield return _KeeperHasBall_();
		}

		IEnumerable _HoldBall_()
		{
			Vector3 p;
			do
			{
				p = (pos + facing * 0.4f + Vector3x.Y * 1.1f).Round(1000f);
				Ball._.BallHeld(0, this, p);
				yield return null;
			} while ((Ball._.pos - p).sqrMagnitude < 1e-6f);
		}

		/// <summary>
		/// Runs under a high ball to where it comes down to head height and jumps to meet it with the
		/// head, towards goal when in range; gives up after 1.5 s.
		/// </summary>
		public IEnumerable _Header_(bool towardsGoal)
		{
			OnExit(() => { busy = false; playerPlatform.AnimNormal(); return true; });
			busy = true;
			yield return ProcThread.initialised;
			float jump = -1f;
			for (float t = 0; t < 1.5f && (jump < 0 || t - jump < 0.6f); t += Platform.fixedDeltaTime)
			{
				Ball.PositionTime drop = Ball._.SolvePredictionForHeightSimple(0, 2.3f);
				if (jump < 0 && drop.t < 0.3f)
				{
					jump = t;
					playerPlatform.AnimHeader();
				}
				Vector3 b = Ball._.pos;
				float head = 1.8f + (jump < 0 ? 0 : Mathf.Sin(Mathf.Clamp01((t - jump) / 0.6f) * Mathf.PI) * 0.5f);
				if (ballDistance < 0.9f && Mathf.Abs(b.y - head) < 0.6f)
				{
					Vector3 goal = captain.targetGoalPosition;
					Referee._.SetLastTouch(this, true, true);
					if (towardsGoal && Vector3.Distance(b, goal) < 25f)
					{
						Vector3 aim = goal + new Vector3(Platform.randPlusMinus(Tunables.goalHalfWidth), 1f, 0);
						Ball._.ShootBall(aim, Vector3.Distance(aim, b) / 14f, Vector3.zero);
					}
					else
					{
						Vector3 d = towardsGoal ? Quaternion.AngleAxis(Platform.randPlusMinus(30f), Vector3x.Y) * (goal - b).ZeroY().normalized : facing;
						Ball._.SetVelocity(d * 12f + Vector3x.Y * 3f);
					}
					AudioManager._.KickBallShoot(0.4f);
					break;
				}
				RunTowards(drop.p.ZeroY());
				yield return null;
			}
		}

		/// <summary>
		/// A sliding tackle towards the ball (or along facing). Reaching the ball first knocks it
		/// loose; reaching an opponent in possession first fouls it: it and the referee are told.
		/// </summary>
		public IEnumerable _Slide_(bool atBall)
		{
			OnExit(() => { busy = false; return true; });
			busy = true;
			yield return ProcThread.initialised;
			Vector3 d = atBall ? (Ball._.pos - pos).ZeroY().normalized : facing;
			if (d.sqrMagnitude < 0.5f)
				d = facing;
			facing = d;
			float speed = pace * 1.3f;
			bool touched = false, fouled = false;
			for (float t = 0; t < 0.7f; t += Platform.fixedDeltaTime)
			{
				vel = d * speed;
				speed *= 0.95f;
				Player owner = Master._.currentPossessor;
				if (!touched && touchingBall)
				{
					touched = true;
					Referee._.SetLastTouch(this, true, true);
					if (owner != null && owner != this)
						Master._.ClearAnyPossessorAndNotify();
					Ball._.SetVelocity(d * (speed + 2f) + Vector3x.Y);
				}
				else if (!touched && !fouled && owner != null && owner.captain != captain && Vector3x.DistanceZeroY(owner.pos, pos) < 0.8f)
				{
					fouled = true;
					SendMessage(owner, new Messages.SlideTackled());
					SendMessage(Referee._, new Messages.SlideTackled());
				}
				yield return null;
			}
			vel = Vector3.zero;
			yield return _Pause_(0.4f);
		}

		/// <summary>
		/// A lunge at the possessor's ball: one try in two pokes it loose (keepBall: takes it).
		/// </summary>
		public IEnumerable _Steal_(bool keepBall)
		{
			OnExit(() => { busy = false; return true; });
			busy = true;
			yield return ProcThread.initialised;
			bool wins = Platform.rand() < 0.5f;
			for (float t = 0; t < 0.4f; t += Platform.fixedDeltaTime)
			{
				if (touchingBall)
				{
					Player owner = Master._.currentPossessor;
					if (!wins && owner != null && owner != this)
						break;
					Referee._.SetLastTouch(this, true, true);
					if (keepBall)
						Master._.SetPossessor(this, true, true);
					else if (owner != null && owner != this)
					{
						Master._.ClearAnyPossessorAndNotify();
						Ball._.SetVelocity((Ball._.pos - owner.pos).ZeroY().normalized * 3f);
					}
					break;
				}
				RunTowards(Ball._.pos, pace);
				yield return null;
			}
		}

		/// <summary> The ball is let through: a player not playing it ignores it. </summary>
		void BallDeflectHandlerIgnore()
		{
			On(typeof(Messages.BallHitYou), m => true);
		}

		/// <summary> The ball that comes near is blocked: it bounces off the body if it reaches it. </summary>
		void BallDeflectHandler()
		{
			IEnumerable _Block_()
			{
				for (float t = 0; t < 0.5f && ballDistance < 2.5f; t += Platform.fixedDeltaTime)
				{
					if (ballDistance < 0.7f && Ball._.pos.y < 2f)
					{
						DeflectBall(Ball._.pos - pos, 1.4f);
						break;
					}
					yield return null;
				}
			}
			On(typeof(Messages.BallHitYou), m =>
			{
				var t = new ProcThread();
				t.AddProc(_Block_());
				AddThread(t);
				return true;
			});
		}

		/// <summary> Bumping into an opponent in possession knocks it. </summary>
		bool CollisionResponseWithPossessor()
		{
			Player p = Master._.currentPossessor;
			if (p == null || p.captain == captain || p.isKeeper || Vector3x.DistanceZeroY(p.pos, pos) >= collisionDistance)
				return false;
			SendMessage(p, new Messages.KnockedYou { knocker = this });
			return true;
		}

		/// <summary>
		/// The ball bounces off the player's body, dir (from the player to the ball) giving the side it
		/// is hit on: the part of its velocity into the body is turned back, times factor - 1 (factor 1
		/// stops it, 2 is a full bounce). The body stands upright, or in a one-shot (a dive) lies across
		/// the facing; a vertical dir is a surface facing up. Sets the ball.
		/// </summary>
		public Vector3 DeflectBall(Vector3 dir, float factor)
		{
			Vector3 n = playerPlatform.isAnimOneShot ? Vector3.Project(dir, facing) : dir.ZeroY();
			n = (n.sqrMagnitude > 1e-6f ? n : dir).normalized;
			Vector3 v = Ball._.vel;
			float a = Vector3.Dot(v, n);
			if (a < 0)
			{
				v -= n * (a * factor);
				Referee._.SetLastTouch(this, false);
			}
			Ball._.SetVelocity(v);
			return v;
		}

		float FlipSignedAngleAboutY(float angle)
		{
			return (angle >= 0 ? 180f : -180f) - angle;
		}

		/// <summary>
		/// The joystick player: it runs with the stick (after the ball by itself while ARPA is on), takes
		/// the ball it touches (from an opponent, when nearer to it), dribbles it, shoots it along the
		/// stick with the shoot button (LobKick, then aftertouch) and passes it with the pass button
		/// to the team-mate PassKick finds, who then has the stick. locked: the stick stays here.
		/// </summary>
		public IEnumerable _JoystickControl_(bool locked)
		{
			On(typeof(Messages.KnockedYou), m => { KnockedResponse(((Messages.KnockedYou)m).knocker, true); return true; });
			On(typeof(Messages.LosePossession), m => true);
			On(typeof(Messages.StopChasingBall), m => true);
			On(typeof(Messages.Player_GoToBaseJoystickControl), m => true);
			// A better placed team-mate chases now: the captain gives it the stick.
			On(typeof(Messages.IAmChasingBall), m => { captain.RemoveChaser(this); return true; });
			OnExit(() =>
			{
				joyLock = joyBlock = false;
				captain.RemoveChaser(this);
				captain.ClearJoyPlayer(this, false);
				Master._.ClearPossessor(this);
				HideAimMarker();
				return true;
			});
			if (captain.joyPlayer != this)
			{
				captain.ClearJoyPlayer(true);
				captain.SetJoyPlayer(this, false);
			}
			joyLock = locked;
			captain.AddChaser(this);
			yield return ProcThread.initialised;
			bool sticky = false;
			while (Loop() && captain.joyPlayer == this)
			{
				Player owner = Master._.currentPossessor;
				if (touchingBall && owner != this && (owner == null || owner.captain == captain && !owner.isKeeper || ballDistance < owner.ballDistance))
				{
					Master._.SetPossessor(this, true, true);
					Referee._.SetLastTouch(this, false, true);
				}
				else if (CollisionResponseWithPossessor())
				{
					yield return _ChaseKnocker_(owner);
					continue;
				}
				// A pass to this player keeps it the possessor while the ball comes.
				AIDecision pass = captain.finalAIDecision;
				bool coming = pass.aiPassReceiver == this && Platform.gameTime < pass.aiPassStart + pass.aiPassTime + 0.5f;
				bool atFeet = Master._.currentPossessor == this && ballDistance <= Tunables._.dribbling.disengageDistance;
				if (Master._.currentPossessor == this && !atFeet && !coming)
					Master._.ClearPossessor(this);
				Vector3 d;
				if (atFeet && captain.input.CheckShoot(out d))
				{
					Master._.ClearPossessor(this);
					HideAimMarker();
					yield return LobKick(d.magnitude > 0.1f ? d : facing, false, false);
					joyBlock = false;
					continue;
				}
				if (atFeet && captain.input.CheckPass() && PassToStick())
					continue;
				if (atFeet)
				{
					ShowAimMarker();
					InputMoveRun(pace * Tunables._.dribbling.speedFactor);
					float boost = Mathf.Clamp01(captain.input.stick[0].dir.magnitude - vel.magnitude / pace) / 2f + 1f;
					DribbleBallKick(ref sticky, 0, boost);
				}
				else if (coming || captain.ARPAActive(this) && (owner == null || owner == this || owner.captain != captain))
					ChaseBall();
				else
					InputMoveRun();
				yield return null;
			}
		}

		/// <summary>
		/// A pass along the stick (or facing) to the team-mate PassKick finds, at 15 m/s; an outfield
		/// receiver gets the stick, the keeper receives it as from the AI.
		/// </summary>
		bool PassToStick()
		{
			Vector3 s = captain.input.stick[0].dir, v;
			Player receiver;
			if (!PassKick(out v, out receiver, s.magnitude > 0.1f ? s.normalized : facing))
				return false;
			float t = Mathf.Max(v.magnitude / 15f, 0.3f);
			Vector3 target = Ball._.pos + v;
			Referee._.SetLastTouch(this, true, true);
			playerPlatform.AnimKick();
			Ball._.ShootBall(target, t, Vector3.zero);
			SendMessage(captain, new Messages.KickedBall());
			captain.finalAIDecision.aiPassStart = Platform.gameTime;
			captain.finalAIDecision.aiPassTime = t;
			captain.finalAIDecision.aiPassPoint = target;
			captain.finalAIDecision.aiPassReceiver = receiver;
			Master._.ClearPossessor(this);
			Master._.SetPossessor(receiver, false, true);
			if (receiver.isKeeper)
				SendMessage(receiver, new Messages.ReceivePass());
			else
			{
				captain.SetJoyPlayer(receiver, false);
				SendMessage(receiver, new Messages.Player_GoToBaseJoystickControl());
			}
			return true;
		}

		/// <summary>
		/// A human set-play taker: it aims with the stick (the push gives the power) until the execute
		/// press, runs to the ball and kicks it; then the referee goes on.
		/// </summary>
		public IEnumerable _JoystickControlSetPlayTaker_(Bridge.SetPlayKicks kick)
		{
			OnExit(() =>
			{
				joyLock = joyBlock = false;
				captain.ClearJoyPlayer(this, false);
				HideAimMarker();
				return true;
			});
			if (captain.joyPlayer != this)
			{
				captain.ClearJoyPlayer(true);
				captain.SetJoyPlayer(this, false);
			}
			joyLock = true;
			yield return ProcThread.initialised;
			// Unaimed: a corner towards the penalty spot, a goal kick up the middle, others at goal.
			Vector3 b = Ball._.pos;
			Vector3 target = kick == Bridge.SetPlayKicks.Corner ? new Vector3(0, 0, Mathf.Sign(b.z) * (Tunables.pitchLength - 11f))
				: kick == Bridge.SetPlayKicks.GoalKick ? Vector3.zero : captain.targetGoalPosition;
			Vector3 d = (target - b).ZeroY().normalized * 0.6f;
			while (Loop() && !captain.input.CheckSetPlayExecute())
			{
				Vector3 s = captain.input.stick[0].dir;
				if (s.magnitude > 0.2f)
					d = s;
				facing = d.normalized;
				ShowAimMarker();
				yield return null;
			}
			HideAimMarker();
			yield return _RunToBall_();
			Master._.ClearPossessor(this);
			yield return LobKick(d, false, true);
			SendMessage(Referee._, new Messages.Referee_Go());
		}

		void ShowAimMarker() { aimMarker = true; }
		void HideAimMarker() { aimMarker = false; }
	}
}
