/*
 * Goalkeeper and ball-handling coroutines for Player: goal-kick positioning, keeper possession and
 * clearance, keeper positioning and diving during set-play kicks, a message-driven default keeper
 * state, and the shared shoot, trap, knock and dribble procs. Each IEnumerable is a proc that
 * registers its message and exit handlers with On and OnExit before its first yield, then steps
 * once per yield. States change either through TerminateSubProc followed by AddProc or through
 * ReplaceMyself. The procs share player fields such as joyLock, joyBlock, busy, backPassFlag,
 * lastKeeperPossessionGain, flickFatigueScore and lastTrapFlick, as well as the captain's
 * joyPlayer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Game
{
	public partial class Player : Entity 
	{
		// SET PLAY: Goal Kick for opposition
		public IEnumerable _SetGoalKick_Prep_()
		{
			// Answers every interruptable query with false while this proc runs.
			OnInterruptableQuery(() => { return false; });
			yield return ProcThread.immediate;

			// The keeper stands on the opposite side from the set-play ball: ball x of -3 gives
			// 8.5, and ball x of 0 or more gives -8.5.
			float x = Referee._.setPlayBallPosition.x < 0 ? 8.5f : -8.5f;
			Vector3 takeFrom = new Vector3(x, 0, -Tunables.pitchLength + 0.5f);
			Vector3 face = Vector3x.Z;
			// Starts half a unit inside the negative-z end line facing +Z; for a team that does
			// not play upwards both the z and the facing are mirrored.
			if (!captain.playUpwards)
			{
				takeFrom.z = -takeFrom.z;
				face.z = -face.z;
			}
			yield return _RunToPosition_(takeFrom, face);
		}


		// SET PLAY: Goal Kick for my Team
		public IEnumerable _SetGoalKick_()
		{
			OnExit(() => { return true; });
			yield return ProcThread.immediate;

			float x = Referee._.setPlayBallPosition.x < 0 ? 8.5f : -8.5f;
			// The end is taken from the ball's side: ball z of 40 gives +(pitchLength - 0.5).
			// Unity's Mathf.Sign returns 1 for 0, so a ball at z = 0 picks the positive end.
			float z = Mathf.Sign(Referee._.setPlayBallPosition.z) * (Tunables.pitchLength - 0.5f);
			Vector3 takeFrom = new Vector3(x, 0, z);
			yield return _TakeSetPlayKick_(Bridge.SetPlayKicks.GoalKick, takeFrom);
		}


		/// <summary>
		/// Runs while a keeper animation plays and deflects the ball at most once, the first time
		/// the keeper touches it while it is still moving toward him.
		/// </summary>
		public IEnumerable _KeeperMissedBall_(OneShotAnim_Thread animThread)
		{
			OnInterruptableQuery(() => { return false; });
			yield return ProcThread.initialised;

			bool touched = false;
			yield return animThread._WaitTillComplete_(() =>
				{
					// Flat offset from a point one unit above the keeper's feet to the ball; a
					// negative dot product with the ball's flat velocity means the ball is heading
					// back toward the keeper.
					Vector3 displacement = (Ball._.pos - (pos + Vector3x.Y)).ZeroY();
					if (!touched && touchingBall && Vector3.Dot(Ball._.vel.ZeroY(), displacement) < 0) 
					{
						// Set before deflecting so that later frames of the same animation cannot
						// deflect the ball again.
						touched = true;
						Ball._.SetVelocity( DeflectBall(displacement, 1.4f) );
					}
				}
			);
		}


		/// <summary>
		/// Clears the ball with a direction from Platform.Random at strength 3, then adds a swerve
		/// of 20 on the Y axis.
		/// </summary>
		private void GoalKick()
		{
			Ball._.ShootBall(Platform.Random(-10,10,0,0,-10,10), 3f, Vector3.zero);
			Ball._.SetSwerve(new Vector3(0,20f,0));
		}


		public IEnumerable _KeeperHasBallPossession_()
		{
			// GoToBaseState ends this possession proc instead of being passed on.
			On(typeof(Messages.Player_GoToBaseState), m => { TerminateMyself(); return true; });
			yield return ProcThread.initialised;

			yield return _InPossession_();
		}
		

		/// <summary>
		/// The next keeper possession will not count as a quick repeat, so a human team keeps
		/// control instead of the automatic kick-away in _KeeperHasBall_.
		/// </summary>
		public void ClearFromBackPass()
		{
			backPassFlag = false;
		}


		public IEnumerable _KeeperHasBall_()
		{				
			// Losing the ball drops whatever sub-proc is running and waits in _LostPossesionWait_.
			On(typeof(Messages.LosePossession), m => 
				{ 
					TerminateSubProc(true);
					AddProc(_LostPossesionWait_());
					return true;
				}
			);

			On(typeof(Messages.Player_GoToBaseJoystickControl), m => 
				{ 
					if (captain.isHuman) 
					{
						captain.ClearJoyPlayer(this, false);
					}
					TerminateSubProc(true);
					return true;
				}
			);
			
			// Every exit path unlocks the joystick, hands back a human team's joystick player and
			// clears the keeper as possessor.
			OnExit
			(
				() =>
				{
					joyLock = false;					
				
					if (captain.isHuman)
					{
						captain.ClearJoyPlayer(this, false);
					}
					
					Master._.ClearPossessor(this);
					return true;
				}
			);

			yield return ProcThread.initialised;

			Referee._.SetLastTouch(this, false, true);
			// Faces straight along z toward the goal the team attacks.
			facing = Vector3x.Z * Mathf.Sign(captain.targetGoalPosition.z);
			
			// The ball stays held until the set play starts; only then is it released and the
			// referee told to restart.
			yield return _WaitForMessage_(typeof(Messages.GameFlow_StartSetPlay));

			Ball._.ReleaseBallFromHold(this, pos);
			SendMessage(Referee._, new Messages.Referee_Go());

			if (captain.isHuman)
			{
				if (captain.joyPlayer != this)
				{
					captain.SetJoyPlayer(this, false);
				}
				joyLock = true;
			}
			
			// Example: possession gained at 100 s, ClearFromBackPass not called, ball regained at
			// 105 s, so kickAway is true and even a human team's keeper clears automatically. The
			// flag is set on every gain, so only a ClearFromBackPass between gains avoids this.
			bool kickAway = backPassFlag && Platform.gameTime - lastKeeperPossessionGain < 10f; // arbitrary number
			lastKeeperPossessionGain = Platform.gameTime;
			backPassFlag = true;

			if (captain.isHuman && !kickAway)
			{
				yield return _KeeperHasBallPossession_();
			}
			else
			{
				// Automatic clearance: kick, run forward at 12 along the facing, play the kick
				// animation, give up possession, then wait half a second.
				GoalKick();
				vel = facing * 12f;
				playerPlatform.AnimGoalKick();
				Master._.ClearPossessor(this);
				yield return _PauseWait_(0.5f);
			}
		}


		/// <summary>
		/// Returns to the goal position and guards. A human team facing a corner or penalty steers
		/// the keeper by stick. Otherwise the keeper tracks the opponent's aim and, once the ball
		/// is touched, dives sideways before chasing it.
		/// </summary>
		public IEnumerable _KeeperDefendSetPlayKick_(Bridge.SetPlayKicks kickType)
		{
			yield return ProcThread.initialised;

			Master._.ClearPossessor(this);
			yield return _URunToPosition_(captain.goalPosition);

			facing = !captain.playUpwards ? -Vector3x.Z : Vector3x.Z;

			playerPlatform.AnimKeeperGuard();

			if ((kickType == Bridge.SetPlayKicks.CornerKick || kickType == Bridge.SetPlayKicks.Penalty) && captain.isHuman)
			{
				yield return _JoystickControlKeeper_();
			}
			else
			{
				// wait until the ball is in play and then decide whether to defend area or chase ball
				float lastTouch = Referee._.lastTouchTime;
				float aim = 0;
				float movement = 0;
				while (Loop())
				{
					// world line intersection

					if (captain.other.isHuman && captain.other.joyPlayer != null)
					{
						Vector3 stick = captain.other.input.stick[0].dir;
						// When the opponent's stick is near idle or points away from the goal they
						// attack, the aim falls back to the line from their controlled player
						// through the ball.
						if ((stick.magnitude < 0.1f) || Vector3.Dot(stick, captain.other.targetGoalPosition - Ball._.pos) < 0)
						{
							stick = (Ball._.pos - captain.other.joyPlayer.pos).normalized;
						}
						// The aim line is crossed with the goal line along X, and the crossing is
						// clamped to the goal mouth.
						float x = Intersects.LineLineIntersect(Ball._.pos, stick, captain.other.targetGoalPosition, Vector3x.X).x;
						x = Mathf.Clamp(x, -Tunables.goalHalfWidth, Tunables.goalHalfWidth);
						// Smooths by 3% per frame: with aim at 0 and a crossing at 3, aim becomes
						// 0.09 after one frame.
						aim += (x - aim) * 0.03f;
						float targetX = aim + movement;
						float speed = targetX - pos.x;
						vel = new Vector3(speed * 2, 0, 0);
						// The keeper is held within a third of the goal half-width; any frame that
						// starts outside it is snapped back with zero velocity.
						float clampX = Mathf.Clamp(pos.x, -Tunables.goalHalfWidth/3, Tunables.goalHalfWidth/3);
						if (pos.x != clampX)
						{
							vel = Vector3.zero;
						}
						pos = new Vector3(clampX, pos.y, pos.z);

						// About one frame in ten picks a new random side offset scaled by half the
						// goal width, which makes the keeper shuffle.
						if (Platform.rand() < 0.1f)
						{
							movement = Platform.randPlusMinus(Tunables.goalHalfWidth * 0.5f);
						}
					}

					FaceBall();
					if (Referee._.lastTouchTime > lastTouch)
					{
						float paceScale = pace * (kickType == Bridge.SetPlayKicks.Penalty ? playerAttributes.keeperPenaltyStrafeSolutionSpeedFactor : playerAttributes.keeperStrafeSolutionSpeedFactor) ;
						// The dive speed is proportional to how far the aim sits toward a post:
						// aim at half the goal half-width gives 0.5 times paceScale. With no human
						// opponent aim stays 0, so the dive has no sideways speed.
						float clampedDirection = Mathf.Clamp(aim / Tunables.goalHalfWidth, -1.0f, 1.0f);
						vel = Vector3x.X * (clampedDirection * paceScale);
						break;
					}
					yield return null;
				}
				
			}
			yield return _KeeperChaseBall_();
		}


		public IEnumerable _KeeperSupportSetPlayKick_(Bridge.SetPlayKicks kickType, Vector3 kickPos)
		{
			// LosePossession is consumed only during a corner and passed on for every other kick
			// type.
			On(typeof(Messages.LosePossession), m => { return kickType == Bridge.SetPlayKicks.CornerKick; });

			if (kickType != Bridge.SetPlayKicks.CornerKick)
			{
				yield return ProcThread.immediate;
				yield return _SupportSetPlayKick_(kickType, kickPos);
			}
			else
			{
				yield return ProcThread.initialised;
				Vector3 targetPos = captain.targetGoalPosition;
				// For a corner the keeper goes up to the target goal end, at the penalty area's
				// half-width in x, and idles there.
				targetPos.x = Tunables.penaltyAreaHalfWidth;
				yield return _URunToPosition_(targetPos);
				yield return _DoNothing_();
			}
		}


		// should be called in child thread that ends when ball has been received
		public IEnumerable _JoystickControlKeeper_()
		{
			OnExit
			(
				() =>
				{
					joyLock = false;					
					captain.ClearJoyPlayer(this, false);
					return true;
				}
			);

			// Takes joystick control from any other player and locks it to the keeper; the exit
			// handler releases it.
			if (captain.joyPlayer != this)
			{
				captain.ClearJoyPlayer(true);
				captain.SetJoyPlayer(this, false);
				joyLock = true;

			}

			yield return ProcThread.initialised;
			float lastTouch = Referee._.lastTouchTime;
			float dx = 0;
			while (Loop())
			{
				// Stick x is added at one third strength, clamped to ±1 and decayed 3% per frame:
				// full right stick from rest gives 0.323, then 0.637.
				dx = Mathf.Clamp(dx + captain.input.stick[0].dir.x / 3, -1, 1);
				dx *= 0.97f;
				vel = Vector3x.X * dx * pace * playerAttributes.keeperPenaltyStrafeSolutionSpeedFactor;

				Vector3 p = pos;
				// Keeps the keeper between the posts whatever the velocity.
				p.x = Mathf.Max(Mathf.Min(p.x, Tunables.goalHalfWidth), -Tunables.goalHalfWidth);
				pos = p;

				// The stick phase ends when the ball is touched, then the keeper chases with
				// _KeeperChaseBall2_.
				if (Referee._.lastTouchTime > lastTouch)
				{
					break;
				}
				yield return null;
			}

			yield return _KeeperChaseBall2_();
		}

		// default state
		public IEnumerable _KeeperBase_()
		{	
			BallDeflectHandlerIgnore();

			On(typeof(Messages.TacticEditor_SelectArea), m => 
				{ 
					TerminateSubProc(true);
					AddProc(_Freeze_());
					return true;
				}
			);

			On(typeof(Messages.Freeze), m => { AddProc(_Freeze_()); return true; } );
			On(typeof(Messages.Volley), m => { return true; } );

			On(typeof(Messages.EndJoystickControl), m => { captain.ClearJoyPlayer(false); return true; } );
			
			On(typeof(Messages.GameFlow_StartSetPlay), m => { return true; } );

			On(typeof(Messages.Player_GoalLoss), m =>
				{
					TerminateSubProc(true);
					AddProc(_Stop_());
					return true;
				}
			);

			On(typeof(Messages.Player_GoalScorer), m =>
				{
					TerminateSubProc(true);
					AddProc(_Stop_());
					return true;
				}
			);
		
			On(typeof(Messages.Player_Celebrate), m =>
				{
					TerminateSubProc(true);
					AddProc(_Stop_());
					return true;
				}
			);

			On(typeof(Messages.IAmChasingBall), m => { return true; } );
			On(typeof(Messages.KnockedYou), m => { return true; } );

			// A penalty shootout stops the keeper with the generic _Stop_; any other stop uses the
			// keeper-specific _KeeperStop_.
			On(typeof(Messages.GameFlow_Stop), m => 
				{ 
					TerminateSubProc(true);

					if (Referee._.penaltyShootout)
					{
						AddProc(_Stop_());
					}
					else
					{
						AddProc(_KeeperStop_());
					}
					return true;
				}
			); 

			On(typeof(Messages.GameFlow_StopTactical), m => 
				{ 
					TerminateSubProc(true);
					AddProc(_KeeperStop_()); 
					return true;
				}
			);

			On(typeof(Messages.LosePossession), m =>
				{
					TerminateSubProc(true);
					AddProc(_KeeperChaseBall_());
					return true;
				}
			);

			On(typeof(Messages.GameFlow_TakeSetGoalKick), m => 
				{ 
					TerminateSubProc(true);
					AddProc(_SetGoalKick_());
					return true;
				}
			);
			
			On(typeof(Messages.GameFlow_DefendGoalKick), m => 
				{ 
					TerminateSubProc(true);
					AddProc(_DefendGoalKick_());
					return true;
				}
			);

			On(typeof(Messages.GameFlow_TakeKickOff), m => 
				{ 
					TerminateSubProc(true);
					AddProc(_RunToKickOffPosition_());
					return true;
				}
			);

			On(typeof(Messages.GameFlow_DefendKickOff), m => 
				{ 
					TerminateSubProc(true);
					AddProc(_RunToKickOffPosition_());
					return true;
				}
			);
			
			On(typeof(Messages.GameFlow_DefendCorner), m => 
				{ 
					TerminateSubProc(true);
					AddProc(_DefendCorner_());
					return true;
				}
			);

			On(typeof(Messages.GameFlow_SupportCorner), m => 
				{ 
					TerminateSubProc(true);
					AddProc(_SupportCorner_());
					return true;
				}
			);

			On(typeof(Messages.ReceivePass), m =>
				{
					TerminateSubProc(true);
					AddProc(_KeeperReceivePass_());
					return true;
				}
			);

			On(typeof(Messages.ChaseBall), m =>
				{
					TerminateSubProc(true);
					AddProc(_ChaseBall_());
					return true;
				}
			);

			On(typeof(Messages.WillYouChaseBall), m =>
				{
					// Confirms to the asking player that this keeper will chase before it starts
					// chasing.
					var msg = (Messages.WillYouChaseBall)m;
					SendMessage(msg.sender, new Messages.IAmChasingBall());
					TerminateSubProc(true);
					AddProc(_ChaseBall_());
					return true;
				}
			);

			On(typeof(Messages.Player_GoToBaseState), m =>
				{
					TerminateSubProc(true);
					AddProc(_KeeperChaseBall_());
					return true;
				}
			);			

			On(typeof(Messages.GameFlow_SupportThrowIn), m =>
				{
					TerminateSubProc(true);
					AddProc(_StayAtTacticalPosition_());
					return true;
				}
			);

			On(typeof(Messages.GameFlow_DefendThrowIn), m =>
				{
					TerminateSubProc(true);
					AddProc(_StayAtTacticalPosition_());
					return true;
				}
			);
		
			On(typeof(Messages.SlideTackled), m =>
				{
					return true;
				}
			);

			On(typeof(Messages.GameFlow_LineUp), m =>
				{
					TerminateSubProc(true);
					AddProc(_LineUp_());
					return true;
				}
			);
	
			On(typeof(Messages.GameFlow_LeavePitch), m =>
				{
					TerminateSubProc(true);
					AddProc(_LeavePitch_());
					return true;
				}
			);
		
			On(typeof(Messages.GameFlow_TacticalPositionInSetPlay), m =>
				{
					return true;
				}
			);

			On(typeof(Messages.GameFlow_DefendSetPlayKick), m =>
				{
					TerminateSubProc(true);
					var msg = m as Messages.GameFlow_DefendSetPlayKick;
					AddProc(_KeeperDefendSetPlayKick_(msg.kickType));
					return true;
				}
			);

			On(typeof(Messages.GameFlow_SupportSetPlayKick), m =>
				{
					TerminateSubProc(true);
					var msg = m as Messages.GameFlow_SupportSetPlayKick;
					AddProc(_KeeperSupportSetPlayKick_(msg.kickType, msg.kickPos));
					return true;
				}
			);

			On(typeof(Messages.GameFlow_TeleportToTacPosition), m =>
			{
				TerminateSubProc(true);
				var msg = m as Messages.GameFlow_TeleportToTacPosition;
				AddProc(_TeleportToTacPosition_(msg.kickoffPos));
				return true;
			});

			yield return ProcThread.initialised;

			// begin run and turn phase
			playerPlatform.AnimNormal();
			while (Loop())
			{
				yield return _RunToTacticalPosition_();
			}
		}

		/// <summary>
		/// Outside a free kick the player deflects the ball upward, has his speed halved and capped
		/// at 10, faces the ball, pauses 0.1 s and then lunges. The lunge speed is d times 15 times
		/// the ball shoot speed, so a unit d with shoot speed 1 gives 15.
		/// </summary>
		private IEnumerable _ShootU_(Vector3 d, bool lob = false, bool freeKick = false)
		{
			Debugging.Log("SHOOT CLIENT:" + d + "   " + pos);


			if (!freeKick) 
			{
				DeflectBall(Vector3.up, 1f);
				vel *= 0.5f;
				facing = (Ball._.vel.ZeroY()).normalized;
				if (vel.magnitude > 10f) {
					vel = vel.normalized * 10f;
				}
				yield return _Pause_(	0.1f);
				vel = d * 0.75f * 20f * Tunables.@_.ball.GetShootSpeed(captain.isHuman);
				DeflectBall(Vector3.up, 1f);
				facing = (Ball._.vel.ZeroY()).normalized;
			} 
			else
			{
				vel = d * 0.75f * 20f * Tunables.@_.ball.GetShootSpeed(captain.isHuman);
			}
		}

		private IEnumerable _Shoot_(Vector3 d, bool lob = false, bool freekick = false, System.Action onKick = null)
		{
			// The caller's busy flag is kept so that the exit handler and the normal ending both
			// restore it.
			bool interruptable = true;
			bool saveBusy = this.busy;
			bool endJoystickControl = false;

			On(typeof(Messages.Player_GoalScorer), m => { interruptable = true; return false; });

			OnExit
			(
				() => 
				{ 
					joyBlock = false;
					joyLock = false;
					busy = saveBusy;
					return true; 
				}
			);
			
			// An EndJoystickControl that arrives during the shot is only recorded; the player
			// returns to base state after the follow-through pause.
			On(typeof(Messages.EndJoystickControl), m => { endJoystickControl = true; return true; });

			Ball._.ballPlatform.ShootFeedback(d);
			yield return ProcThread.initialised;
			yield return LobKick(d, lob, freekick);
			
			joyBlock = true;
			joyLock = false;
			busy = true;
			// Possession is cleared only after LobKick has finished.
			Master._.ClearPossessor(this);

			joyBlock = false;
			joyLock = false;
			busy = saveBusy;
			interruptable = false;
			
			if (onKick != null)
			{
				onKick();
			}

			// sleep for the duration of the time it will take the ball to reach next desination
			if (Debugging.DAFy())
			{
				// The pause scales with speed: at speed 8 this branch waits 0.4 s because of the
				// clamp, and the other branch waits 0.5 s. At speed 3 both wait 0.3 s.
				float dafiedTime = Mathf.Clamp(vel.magnitude / 10f, 0.2f, 0.4f);
				yield return _PauseWait_(dafiedTime, allowInterruption:false);
				interruptable = true;
			}
			else
			{
				float pauseTime = Mathf.Min (0.5f, vel.magnitude / 10f);
				yield return _PauseWait_(pauseTime, allowInterruption:false);
				interruptable = true;
			}
			if (endJoystickControl)
			{
				SendMessage(this, new Messages.Player_GoToBaseState());
			}
		}


		private IEnumerable _SetPlayShoot_(Vector3 d)
		{
			yield return _Shoot_(d);
		}


		/// <summary>
		/// For `time` seconds the player drifts at half pace in a random flat direction, changed on
		/// about 5% of frames, while claiming last touch and magnetising the ball to his feet.
		/// </summary>
		private IEnumerable _TrapAI2_(float time)
		{
			On(typeof(Messages.KnockedYou), m => { return true; } );

			yield return ProcThread.initialised;
			float startTime = Platform.gameTime;
			Vector3 movement = Vector3.zero;
			
			while (Loop())
			{
				if (Platform.gameTime - startTime > time) 
				{
					break;
				}				
				if (Platform.rand() < 0.05f) {
					movement = Platform.Random(-1f,1f,0,0,-1,1);
				}
				vel = movement * pace / 2f;
				Referee._.SetLastTouch(this, false, true);
				Magnet(Ball._, 10f, 0.6f, 0.2f, 0.11f, 1.75f);
				yield return null;
			}
		}
		

		// proc to control ball
		// when this terminates, ball should belong to the player and should be under AI control
		private IEnumerable _TrapAI_(float time)
		{
			// Same drift as _TrapAI2_, but direction changes on about 1% of frames, with a strafe
			// animation and an aim marker; both the exit handler and the normal ending restore the
			// normal animation.
			On(typeof(Messages.KnockedYou), m => { return true; } );

			OnExit
			(
				() => 
				{
					playerPlatform.AnimNormal();
					return true;
				}
			);

			yield return ProcThread.initialised;
			playerPlatform.AnimStrafeWithBall();
			float startTime = Platform.gameTime;
			Vector3 movement = Vector3.zero;
			
			while (Loop())
			{		
				ShowAimMarker();
					
				if (Platform.gameTime - startTime > time) 
				{
					break;
				}			
				
				if (Platform.rand() < 0.01f) {
					movement = Platform.Random(-1f,1f,0,0,-1,1);
				}
				vel = movement * pace / 2f;

				Referee._.SetLastTouch(this, false, true);
				Magnet(Ball._, 10f, 0.6f, 0.2f, 0.11f, 1.75f);
				yield return null;
			}
			
			playerPlatform.AnimNormal();
		}
		

		private IEnumerable _Trap_()
		{
			OnExit
			(
				() => 
				{
					playerPlatform.AnimNormal();
					return true;
				}
			);

			yield return ProcThread.initialised;

			// Repeated traps build fatigue: a trap more than 1 s after the last resets it to 0,
			// and one 0.5 s after adds 1.5.
			float t = Platform.gameTime - lastTrapFlick;
			if (t > 1f) {
				flickFatigueScore = 0f;
			} else {
				flickFatigueScore += (2f - t);
			}
			lastTrapFlick = Platform.gameTime;

			playerPlatform.AnimStrafeWithBall();
			float startTime = Platform.gameTime;

			while (Loop())
			{
				// Fatigue decays 0.05 per frame and is capped at 2, so fatigueFactor runs from 1
				// at no fatigue to 0.5 at full fatigue and scales both drag and flick speed.
				flickFatigueScore = Mathf.Max(flickFatigueScore - 0.05f, 0f);
				var fatiguePower = Mathf.Clamp(flickFatigueScore, 0, 2f);
				// 1 at 0, 0.5 at 2
				float fatigueFactor = 1f - (fatiguePower) / 4f;

				ShowAimMarker();

				float tap = captain.input.CheckKickFromTrap();
				// A kick tap while trapping lobs the ball along the facing and hands control back
				// to the joystick base state.
				if (tap >= 0f)
				{
					yield return _Shoot_(facing, true);
					SendMessage(this, new Messages.Player_GoToBaseJoystickControl());
					yield return _DoNothing_();
					break;
				}
				// detect trap release
				if (captain.input.CheckTrapEnd())
				{
					Vector3 d;
					// A shoot input within 0.2 s of starting the trap turns the release into a
					// shot.
					if (Platform.gameTime - startTime < 0.2f && captain.input.CheckShoot(out d, true))
					{
						yield return _Shoot_(d);
						SendMessage(this, new Messages.Player_GoToBaseState());
						yield return _DoNothing_();
						break;
					}

					Vector3 stick = captain.input.stick[0].dir;
					// A near-full stick flicks the ball along it at 0.9 pace times fatigue with 3
					// upward, then releases it; a partial stick just ends the trap, and an idle
					// stick keeps trapping.
					if (stick.magnitude > 0.9f)
					{
						Ball._.SetVelocity(stick * (pace * 0.9f * fatigueFactor) + Vector3x.Y * 3f); 
						SendMessage(this, new Messages.ReleaseBall());
						yield return _DoNothing_();
						break;
					}
					else if (stick.magnitude > 0.1f)
					{
						break;
					}
				}
				// drag player while holding ball
				InputMoveTrap(0.4f * fatigueFactor);
				Magnet(Ball._, 10f, 0.6f, 0.2f, 0.11f, 1.75f);
				// The trap ends once the ball has slipped more than 0.75 away.
				if (ballDistance > 0.75f)
				{
					break;
				}
				yield return null;
			}

			playerPlatform.AnimNormal();
		}


		private IEnumerable _EndTrap_()
		{
			OnExit
			(
				() => 
				{
					playerPlatform.AnimNormal();
					return true;
				}
			);

			// Only a 0.15 s pause with the normal animation restored on exit.
			yield return ProcThread.initialised;

			// Hack: added this in because on a network client the ball goes
			// to state p1possession after the ReleaseBall message has been sent
			// and so this proc is not run.
			// There may be a better way to handle this not sure.
			// tried rearranging the networkBall get state in player possession
			// but that stopped the balls from being able to roam around when both
			// players are not near to it.
			yield return _Pause_(0.15f);
		}


		private void KnockedResponse(Player knocker, bool andBall)
		{
			// Pushes the player out to 1.1 from the knocker, but only when closer than 1. Example:
			// knocker at the origin and player at (0.5,0,0) gives a new position of (1.1,0,0).
			// When the two nearly coincide, the push follows the current possessor's facing from
			// the player's own position.
			Vector3 displacement = pos - knocker.pos;
			float dist = displacement.magnitude;
			if (dist < 1) {
				Vector3 pushedPos;
				if (dist > 0.01f) {
					pushedPos = knocker.pos + displacement.normalized * 1.1f;
				} else {
					pushedPos = pos + Master._.currentPossessor.facing * 1.1f;
				}
				// When moving against the knocker, the velocity is replaced by 40% of the
				// knocker's velocity along the displacement; otherwise that push is added to it.
				if (Vector3.Dot(knocker.vel, vel) < 0) {
					vel = Vector3.Project(knocker.vel, displacement) * 0.4f;
				} else {
					vel += Vector3.Project(knocker.vel, displacement) * 0.4f;
				}
				if (andBall && touchingBall) 
				{
					Ball._.SetVelocity(vel * 1.5f);
				}
				pos = pushedPos;
			}	
		}


		// Called when the possessing player is knocked over.
		public IEnumerable _PossessorKnocked_(float time, Player knocker)
		{
			On(typeof(Messages.KnockedYou), m => { return true; } );
		
			OnExit
			(
				() => 
				{
					busy = false;
					return true; 
				}
			);

			busy = true;
			yield return ProcThread.initialised;
			
			KnockedResponse(knocker, true);
			
			float start = Platform.gameTime;
			
			while (Loop())
			{
				// The knock lasts `time` times speed/12, clamped to 0.1..1: time 0.5 at speed 6
				// lasts 0.25 s. The limit is recomputed each frame from the decaying velocity, so
				// it shortens as the player slows.
				float scaleTime = Mathf.Clamp(vel.magnitude / 12, 0.1f, 1f);
				if (Platform.gameTime - start > time * scaleTime) 			
				{
					break;
				}
				vel = vel * 0.99f;
				yield return null;
			}
		}


		// controls the ball when the player is in possession by extenal AI
		private IEnumerable _TouchingBall_(bool shoot = false)
		{
			float knockTimer = 0;

			On(typeof(Messages.KnockedYou), m =>
				{
					var knocker = ((Messages.KnockedYou)m).knocker;
					ReplaceMyself(_PossessorKnocked_(0.5f, knocker));
					return true;
				}
			); 

			On(typeof(Messages.ReleaseBall), m =>
				{
					ReplaceMyself (_EndTrap_());
					return true;
				}
			);

			OnExit
			(
				() => 
				{
					playerPlatform.AnimNormal();
					currentMaxSpeed = pace * 1f;
					HideAimMarker();
					return true;
				}
			);
			
			yield return ProcThread.initialised;

			Referee._.SetLastTouch(this, false, true);
			
			// A trap held at the moment of touch cancels any requested shot and traps first.
			if (captain.input.CheckTrapOnTouch())
			{
				shoot = false;
				yield return _Trap_();
			}

			bool previousSticky = false;
			float touchStartTime = Platform.gameTime;

			while (Loop())
			{
				ShowAimMarker();

				// The proc relies on Master's possessor being this player for its whole life and
				// throws as soon as it is not.
				if (Master._.currentPossessor != this)
				{
					throw new Exception("ERROR: possessor master is not om sync");
				}
				
				InputMoveRun(pace * Tunables._.dribbling.speedFactor);

				if (vel.magnitude < 3.0f)
				{	
					playerPlatform.AnimStrafeWithBall();
				}
				
				// A requested shot is checked at once; otherwise a shot is only accepted after
				// four fixed time steps of touch.
				if (shoot || (Platform.gameTime - touchStartTime >= Platform.fixedDeltaTime * 4) )
				{
					Vector3 d;
					if (captain.input.CheckShoot(out d))
					{
						shoot = false;
						yield return _Shoot_(d);
						SendMessage(this, new Messages.Player_GoToBaseState());
						break;
					}
				}
				
				if (captain.input.CheckTrap())
				{
					yield return _Trap_();
				}
				else if (shoot)
				{
					// A requested shot with no shoot input pushes the ball ahead at 1.4 times the
					// player's velocity plus 3 upward.
					shoot = false;
					Ball._.SetVelocity(vel * 1.4f + Vector3x.Y * 3f);
					SendMessage(this, new Messages.Player_GoToBaseState());
					yield return _DoNothing_();
				}
				// The ball is held sticky for the first 0.25 s of touch.
				int sticky = (Platform.gameTime - touchStartTime < 0.25f ? 1 : 0);

				if (ballDistance > Tunables._.dribbling.disengageDistance)
				{
					break;
				}
				
				// Boost runs from 1 to 1.5 when the stick asks for more than the current speed
				// fraction: full stick at standstill gives 1.5, and no extra stick gives 1.
				float boost = Mathf.Clamp01((captain.input.stick[0].dir.magnitude - vel.magnitude / pace)) / 2f + 1f;

				var dist = DribbleBallKick(ref previousSticky, sticky, boost);

				if (dist > Tunables._.dribbling.disengageDistance)
				{
					break;
				}

				yield return null;
			}
			
			currentMaxSpeed = pace * 1f;
		}
	}
}
