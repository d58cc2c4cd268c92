#region

using System;
using UnityEngine;
using Object = UnityEngine.Object;

#endregion

namespace Game
{
public partial class Player : Entity
{    
	/// <summary>
	/// Returns the horizontal distance to the ball. While the sticky condition holds, it pulls the
	/// ball toward a point ahead of the player and sets `previousSticky`. On the first call after
	/// that condition lapses, it taps the ball forward once, then clears `previousSticky`. A
	/// negative `forceSticky` skips the magnet even when the condition holds.
	/// </summary>
	private float DribbleBallKick(ref bool previousSticky, int forceSticky = 0, float boost = 1f)
	{
		var ballDelta = (Ball.@_.pos - pos).ZeroY();
		var ballDist = ballDelta.magnitude;
		
		Vector3 forward;
		float fwDist;
		
		// Below the threshold speed the player's facing is used as forward, because the velocity
		// direction is unreliable near zero.
		if (vel.magnitude < Tunables.@_.player.useFaceVelThreshold)
		{
			forward = facing.normalized;
			fwDist = Tunables.@_.dribbling.magnetForwardDistanceStill;
		}
		else
		{
			forward = vel.normalized;
			fwDist = Tunables.@_.dribbling.magnetForwardDistance;
		}
		
		var dir = ballDelta/ballDist;
		var side = forward.Rot90();
		
		var sideDistance = Vector3.Dot(ballDelta, side);
		// Scales the forward offset by speed, reaching the full amount at 10 units/s; at 5 units/s
		// the target sits half of `fwDist` ahead.
		var vs = Mathf.Clamp01(vel.magnitude/10f);
		var target = pos +
			forward*fwDist*vs +
			Vector3x.Y * Tunables.@_.dribbling.magnetHeight;
		
		var dot = Vector3.Dot(dir, forward);
		// True when the ball lies outside the cone around forward whose cosine limit is
		// `stickyCosAngle`.
		var outsideStickyAngle = dot<Tunables.@_.dribbling.stickyCosAngle;
		
		var inside = true;
		var resting = false;	
		var slow = vel.magnitude < Tunables.@_.dribbling.stickySpeed;
		
		// With `inside` true and `resting` false, this reduces to: ball outside the cone, player
		// slower than `stickySpeed`, or `forceSticky` positive.
		if (inside && (outsideStickyAngle || resting) || slow || forceSticky > 0)
		{
			if (forceSticky >= 0)
			{
				Magnet2(Ball.@_, Tunables.@_.dribbling.magnetForce, Tunables.@_.dribbling.magnetDamp, target, Tunables.@_.dribbling.magnetPlayerSpeedFactor);
				
				Ball.@_.angularPhysics.angularVelocity *= Tunables.@_.dribbling.stickySpinDamping;
				
				previousSticky = true;
				return ballDist;
			}
		}
		if (previousSticky)
		{
			var dribbleBallVel = forward.normalized;
			
			//max sure vel.magnitude > 0
			var mag = vel.magnitude;
	
			if (mag < 0)
				mag = 0;
				
			// Horizontal tap speed comes from the kick curve at speed divided by `speedFactor`,
			// multiplied by `boost`; lift comes from a separate curve of raw speed.
			dribbleBallVel *= Tunables.@_.player.dribbleKickCurve.f(mag/Tunables.@_.dribbling.speedFactor)*boost;
			
			dribbleBallVel.y = Tunables.@_.player.dribbleKickCurveY.f(mag);
			
			// Adds a sideways correction proportional to the ball's lateral offset, rounded to
			// 1/1000, pulling the ball back toward the player's line.
			Ball.@_.vel = dribbleBallVel + (side*sideDistance*Tunables.@_.dribbling.magnetCentreCorrection).Round(1000f);
			
			// Adds spin about the axis perpendicular to both up and the ball's horizontal
			// velocity, scaled by `tapSpinFactor`.
			Ball.@_.angularPhysics.angularVelocity += Vector3.Cross(Vector3.up, Ball.@_.vel.ZeroY())*Tunables.@_.dribbling.tapSpinFactor;
				
			AudioManager.@_.BallTap();
			if (captain.isHuman)
			{
            	Ball.@_.ballPlatform.TapFeedback();
            }
            
            lastDribbleKick = Platform.gameTime;
		}
		
		previousSticky = false;

		return ballDist;
	}

	/// <summary>
	/// Possession loop for a human-controlled player. It gives up the ball when it is more than 6
	/// away or after 3 s without a touch; each touch restarts the timer.
	/// </summary>
	private
	System.Collections.IEnumerable _InPossession_()
	{
        // A knock while in possession goes to `KnockedResponse` with `false`; `_ChaseBall_` passes
        // `true`.
        base.On(typeof(Messages.KnockedYou), (ProcMessage m) =>
        {
        var p = ((Messages.KnockedYou) m).knocker;

            KnockedResponse(p, false);
            return true;
        });

		OnExit(() =>
        {
        Master.@_.ClearPossessor(this);

		HideAimMarker();

        return true;
        }
               );

        Master.@_.SetPossessor(this, true, true);

		Referee.@_.SetLastTouch(this, false, true);

        yield return initialised;

    float startTime = Platform.gameTime;
    
		while (Loop())
		{
		ShowAimMarker();
		
		if (Master.@_.currentPossessor != this)
			throw new Exception("ERROR: possessor master is not om sync");

		// release if they get too far from Ball or if they've been there too long		
		if (ballDistance > 6f || Platform.gameTime - startTime > 3f)
			break;

		// press backwards to release ball...

		if (captain.joyPlayer == this &&
			( ballDistance > 2.0f || Platform.gameTime - startTime > 0.75f ) &&
			( Vector3.Dot(facing, Ball.@_.pos - pos) < 0f || captain.input.stick[0].dir.magnitude < 0.1f ) &&
			Debugging.DAFy() )
		{
			break;
		}
		
        // With a shot pending, the player sprints at 1.2× pace only while within 3 of the ball;
        // farther away, possession is dropped.
        if (captain.input.CheckShootPending())
        {
        	if (ballDistance < 3f)
        	{
					RunTowards(Ball.@_.pos, pace * 1.2f);
				if (touchingBall)
				{
	        		// Runs the touch routine in shooting mode and, when this routine resumes,
	        		// restarts the 3 s timeout.
	        		yield return _TouchingBall_(true);
	        		
	        		startTime = Platform.gameTime;
	        	}
			}
			else
			{
				break;
			}        		
		}
		else
		{
	        InputMoveRun();

			if (touchingBall)
			{
        		yield return _TouchingBall_(false);
				
				startTime = Platform.gameTime;
			}
        }

		yield return null;
		}
	}
	
	/// <summary>
	/// Moves a receiver so it arrives at the planned pass point when the pass is due, then switches
	/// to chasing. On first touch it becomes `_InPossession_`; it ends 3 s after starting if no
	/// touch comes.
	/// </summary>
	private
	System.Collections.IEnumerable _ReceivePass_()
	{
	captain.lastAIDecision.decision = Player.Action.None;
	
	OnExit(() =>
	{
		Master.@_.ClearPossessor(this);
		
		return true;
	});

	Master.@_.SetPossessor(this, true, true);

	yield return initialised;
	
	// The pass plan is read after `initialised`, from the captain's last AI decision.
	var aiPassStart = captain.lastAIDecision.aiPassStart;
	var aiPassTime = captain.lastAIDecision.aiPassTime;
	var aiPassPoint = captain.lastAIDecision.aiPassPoint;
	
    var startTime = Platform.gameTime;
    
    bool headingToTarget = true;
	
	while (Loop())
	{
		if (Master.@_.currentPossessor != this)
			throw new Exception("ERROR: possessor master is not in sync");
		
		if (touchingBall)
		{
			startTime = Platform.gameTime;
			
			ReplaceMyself(_InPossession_());
			yield break;
		}

		if (headingToTarget)
		{
		float timeRemaining = aiPassStart + aiPassTime - Platform.gameTime;
				
			// The pass has taken longer than it should have, or the pass has finished with the ball not touched by the player
			if (timeRemaining <= 0f)	{
				headingToTarget = false;
				}
			else
			{
			var dist = (aiPassPoint - pos).magnitude;
			// Required speed covers the remaining distance in the remaining time; 6 units with 1.5
			// s left gives 4 units/s.
			var speed = dist/timeRemaining;

			var aspeed = RunTowards(aiPassPoint, speed);

			// Heading to the point also stops once the ball is within 2, or the achieved speed
			// drops below 0.5, meaning the player is effectively there.
			if (ballDistance < 2f || aspeed < 0.5f)
			{
				headingToTarget = false;
				}
			}
		}
		
		if (!headingToTarget)
		{
		UpdateInterceptCalculationNow();
	
		// A positive `interceptTime` means an intercept point exists; otherwise the player runs
		// straight at the ball.
		if (interceptTime > 0f)
			RunTowards(interceptPosition);
		else
			RunTowards(Ball.@_.pos);
		
			if (Platform.gameTime - startTime > 3f) break;
		}
		
		yield return null;
	}
}
	
	/// <summary>
	/// AI possession loop. It starts a `ChooseAction` thread for decisions and leaves the ball once
	/// it is more than 6 away.
	/// </summary>
	private
	System.Collections.IEnumerable _InPossessionAI_(bool receivePass)
	{
        base.On(typeof(Messages.KnockedYou), (ProcMessage m) =>
        {
		var p = ((Messages.KnockedYou) m).knocker;

        KnockedResponse(p, false);
			
		return true;
		});
		
		OnExit(() =>
        {
        Master.@_.ClearPossessor(this);

		return true;
        }
               );

        Master.@_.SetPossessor(this, true, true);

		// Runs the intercept calculation before the loop reads `interceptTime` and
		// `interceptPosition`.
		InterceptCalculation();
		
		AddThread(new ChooseAction(this));

		Referee.@_.SetLastTouch(this, false, true);

        yield return initialised;

		
		if (receivePass)
		{
		yield return _ReceivePassAI_();
			
			// The receive phase may lose the ball; in that case the routine ends instead of
			// tripping the sync check below.
			if (Master.@_.currentPossessor != this)
				yield break;
		}
		
		while (Loop())
		{
		if (Master.@_.currentPossessor != this)
			throw new Exception("ERROR: possessor master is not in sync: I am " + this + ", they are " +
				(Master.@_.currentPossessor!=null? ""+Master.@_.currentPossessor:"<null>"));
		

		if (touchingBall)
			yield return _TouchingBallAI_();

    
		UpdateInterceptCalculationNow();
	
		if (interceptTime > 0f)
			RunTowards(interceptPosition);
		else
			RunTowards(Ball.@_.pos);

		if (ballDistance > 6f)
		{
			break;
		}
		
		yield return null;
		}
	}


    /// <summary>
    /// Holds the player in place for `time` seconds while `waiting` is set. Slide-tackle messages
    /// switch the routine to interruptible.
    /// </summary>
    public
    System.Collections.IEnumerable _PauseWait_(float time, bool allowInterruption = false, bool faceBall = true)
    {
    waiting = true;
    
	On(typeof(Messages.EndJoystickControl), (ProcMessage m) => false);

    On(typeof(Messages.SlideTackled), (m)
        => { allowInterruption = true; return false; });

    // The lambda captures `allowInterruption`, so a later change by the slide-tackle handler is
    // seen by the query.
    OnInterruptableQuery(() => allowInterruption);

	OnExit(() =>
	{
	waiting = false;
	
	return true;
	});

    yield return initialised;

	var startTime = Platform.gameTime;
	
	while (Loop())
	{
		if (Platform.gameTime - startTime > time) break;

		// Per-frame decay: after 10 frames velocity is about 0.54 of its start value.
		vel *= 0.94f;
		
		if (faceBall)
			FaceBall();
		
		yield return null;
	}
	}

    /// <summary>
    /// Refreshes the intercept calculation, then returns the ball position if the ball is off the
    /// pitch, otherwise the intercept point.
    /// </summary>
    public Vector3 ChaseTarget()
    {
	UpdateInterceptCalculationNow();
	
	if (Ball.@_.OffPitch())
		return Ball.@_.pos;
	
    return interceptPosition;
    }


	public float ChaseBall()
	{
	return ChaseBall(ChaseTarget());
	}

	public float ChaseBall(Vector3 v)
	{
		return RunTowards(v);
	}

	/// <summary>
	/// After being knocked, the player drifts with the knocker's velocity for `time` seconds,
	/// decaying by 0.97 per frame, and is kept out of the knocker's ground position.
	/// </summary>
	public System.Collections.IEnumerable _ChaseBallKnocked_(float time, Player p)
	{
	bool interrupted = false;
	
    On(typeof(Messages.IAmChasingBall), (ProcMessage m)
        => { interrupted = true; return true; });
	
	OnExit(() => { busy = false; return true; } );

	busy = true;

	vel = p.vel;

	var start = Platform.gameTime;
	
	yield return initialised;
	
	while (Loop())
	{
		if (Platform.gameTime - start > time) break;
		
		var pp = p.pos.ZeroY();
		var D = pos - pp;
		var d = D.magnitude;
		
		// Pushes the player to 0.76 when closer than 0.75, just past the threshold, so the next
		// frame does not re-trigger.
		if (d < 0.75f)
		{
			pos = pp + D.normalized*0.76f;
			}
			
		vel *= 0.97f;
		
		yield return null;
		}
	
	// An `IAmChasingBall` arriving during the drift only takes effect here, after the timed loop
	// ends.
	if (interrupted)
		SendMessage(this, new Messages.Player_GoToBaseState());
	}
	
	
	/// <summary>
	/// Briefly separates this player from `p` (about 0.1 s). If this player is touching the ball
	/// and is closer to it than the current possessor, possession is cleared.
	/// </summary>
	public
	System.Collections.IEnumerable _ChaseKnocker_(Player p)
	{
	bool interrupted = false;
	
    On(typeof(Messages.IAmChasingBall), (ProcMessage m)
        => { interrupted = true; return true; });
	
	OnExit(() => { busy = false; return true; } );

	busy = true;

	var start = Platform.gameTime;

	yield return initialised;
	
	while (Loop())
	{
		if (touchingBall)
		{
			if (Master.@_.currentPossessor == null) break;
	
			if (ballDistance < Master.@_.currentPossessor.ballDistance)
			{
				Master.@_.ClearAnyPossessorAndNotify();
				break;
				}
			}
		
		var D = pos - p.pos;
		var d = D.magnitude;
		
		if (d < 0.75f)
		{
			if (d < 0.01f)
			{
				// At near-zero separation the offset has no usable direction, so facing is used
				// instead.
				D = facing;	// dodgy...
			}
	
			pos = p.pos + D.normalized*0.76f;
			
 				
			var d2 = Ball.@_.pos - pos;
			
			if (d2.magnitude > 0.01f)
			{	
				var r = d2.Rot90();
				// Adds a 2 units/s sidestep perpendicular to the direction to the ball; the side
				// follows the sign of the cross product of the separation and ball offsets.
				vel += r.normalized*2*Mathf.Sign(Vector3x.CrossY(D, d2));
			}
		}
		
		if (Platform.gameTime - start > 0.1f) break;
		
		yield return null;
	}
	    
	if (interrupted)
		SendMessage(this, new Messages.Player_GoToBaseState());
	}

	/// <summary>
	/// True when this player should intercept ahead of `p`. A negative `interceptTime` means no
	/// intercept. With both negative, raw ball distance decides. Otherwise an in-bounds intercept
	/// beats an out-of-bounds one. Two in-bounds intercepts compare times: with margin 1.1, 1.0 s
	/// beats 0.95 s because 1.0 &lt; 1.045. Two out-of-bounds intercepts go to whoever is nearer
	/// the ball's predicted exit point.
	/// </summary>
	public bool isBetterInterceptor(Player p, float marginFactor)
	{
		if (interceptTime < 0f)
		{
			return p.interceptTime < 0f && ballDistance < p.ballDistance*marginFactor;
			}
		else
		{
			if (p.interceptTime < 0f)
				return true;
			
			if (Master.WithinPitchBounds(interceptPosition))
			{
				if (!Master.WithinPitchBounds(p.interceptPosition))
				{
					return true;
				}
				else
				{
					return interceptTime < p.interceptTime*marginFactor;
					}
			}
			else
			{
				if (Master.WithinPitchBounds(p.interceptPosition))
				{
					return false;
					}
				else
				{
				var bd = Ball.@_.predictedExitBounds;
				
					if (Vector3.Distance(bd, pos)<Vector3.Distance(bd, p.pos))
						return true;
					else
						return false;
					}
				}
			}
	}


	/// <summary>
	/// Chases the ball until the player touches it, is knocked, or a better-placed teammate exists.
	/// On touch it hands off to joystick control (human) or AI possession.
	/// </summary>
	public
	System.Collections.IEnumerable _ChaseBall_()
	{
		base.On(typeof (Messages.KnockedYou), (ProcMessage m) =>
		{
			var p = ((Messages.KnockedYou) m).knocker;

			KnockedResponse(p, true);

			// The sub-routine is terminated before `ReplaceMyself`, so no nested routine survives
			// into the knocked drift.
			TerminateSubProc(true);
			playerPlatform.AnimNormal();
			ReplaceMyself(_ChaseBallKnocked_(0.25f, p));
			return true;
		});

		// The exit action undoes everything entry and the loop may set: the chaser registration,
		// possession, the joystick assignment, animation and feedback.
		OnExit(() =>
			{
				amChasing = false;
				captain.RemoveChaser(this);

				if (Master.@_.currentPossessor == this)
					Master.@_.ClearPossessor(this);

				if (captain.joyPlayer == this)
					captain.ClearJoyPlayer(false);

				playerPlatform.AnimNormal();
				playerPlatform.SetARPAFeedback(false);

				return true;
			}
		);

		On(typeof (Messages.IAmChasingBall), m =>
		{
			SendMessage(this, new Messages.Player_GoToBaseState());
			return true;
		});

		On(typeof (Messages.StopChasingBall), m =>
		{
			SendMessage(this, new Messages.Player_GoToBaseState());
			return true;
		});

		On(typeof (Messages.StopARPA), m =>
		{
			if (!captain.isHuman)
				throw new Exception("Must be a human team for StopARPA message ");

			ReplaceMyself(_JoystickControl_(false));
			return true;
		});

		captain.AddChaser(this);

		yield return initialised;

		if (captain.arpaActive)
		{
			playerPlatform.SetARPAFeedback(true);
		}

		// AI players wait their chase reaction time before moving; human teams react at once.
		if (!captain.isHuman)
			yield return _Pause_(playerAttributes.chaseReactionTime);

		if (Referee.@_.MyTeamHasLastTouch(this))
		{
			// When this team touched the ball last and nobody holds it, the chaser claims
			// possession and may take the joystick from another unlocked teammate.
			if (Master.@_.currentPossessor == null)
			{
			Master.@_.SetPossessor(this, true, true);
			
			if (captain.joyPlayer != null && captain.joyPlayer != this && captain.ARPAActive(this) && !captain.joyLocked)
			{
				captain.ClearJoyPlayer(true);
				captain.SetJoyPlayer(this, false);
				}
			}
		}
		
		amChasing = true;

		float startTime = Platform.gameTime;
		float waitingAirBall = 0f;

		while (Loop())
		{
			if (!captain.isHuman) // check if we can intercept opponent..
			{
				var vBallPos = Ball.@_.pos - pos;
				var vIntercept = interceptPosition - pos;

				if (Master.@_.currentPossessor == null || Master.@_.currentPossessor.captain != captain)
				{
					// AI tackling: a 2% chance per frame when the intercept point is within 5 and
					// the player is moving within 60° of it (cosine > 0.5).
					if (vIntercept.magnitude < 5f && Platform.rand() < 0.02f)
					{
						if (Vector3.Dot(vIntercept.normalized, vel.normalized) > 0.5f)
						{
							var p = Ball.@_.pos;

							if (p.y > 2f)
							{
								yield return _Header_(true);
							}
							else if (Master.@_.currentPossessor == null ||
							         Vector3.Distance(Ball.@_.pos, Master.@_.currentPossessor.pos) > 0.5f ||
							         Platform.rand() < 0.5f)
							{
								// Slides when there is no possessor, when the possessor is on the
								// far side of the ball from this player, or on a coin flip.
								if (Master.@_.currentPossessor == null ||
								    Vector3.Dot(-vBallPos.normalized, (Master.@_.currentPossessor.pos - Ball.@_.pos).normalized) <
								    0f
								    || Platform.rand() < 0.5f)
								{
									yield return _Slide_(true);
								}
							}
						}
					}
				}
			}

			// `waitingAirBall` holds the time the wait began, with 0 meaning not waiting. Any ball
			// touch after that time ends the wait.
			if ((waitingAirBall != 0f) && (Ball.@_.lastBallTouch > waitingAirBall))
			{
				playerPlatform.AnimNormal();
				waitingAirBall = 0f;
			}

			// On nearly reaching the chase target with the ball above 1, the player claims
			// possession, stops, faces the ball and plays the wait-for-air-ball animation.
			if ((waitingAirBall == 0f) && ChaseBall() < 0.3f)
			{
				var p = Ball.@_.pos;

				if (p.y > 1f)
				{
					Master.@_.SetPossessor(this, true, true);

					facing = (Ball.@_.pos - pos).ZeroY().normalized;
					vel = Vector3.zero;
					playerPlatform.AnimWaitAirBall();

					waitingAirBall = Platform.gameTime;
				}
			}

			if (ballDistance < 1.5f)
			{
				waitingAirBall = 0f;

				var p = Ball.@_.pos;

				if (p.y < 1f && Master.@_.currentPossessor != this)
				{
					// Tries a steal on a low ball when the possessor's facing points back toward
					// this player, or on a 10% chance.
					if ((Master.@_.currentPossessor != null &&
					     Vector3.Dot(Master.@_.currentPossessor.facing, Master.@_.currentPossessor.pos - pos) < 0)
					    || Platform.rand() < 0.1f)
					{
						yield return _Steal_(false);
					}
				}
			}

			if (CollisionResponseWithPossessor())
			{
				waitingAirBall = 0f;

				yield return _ChaseKnocker_(Master.@_.currentPossessor);
			}
			else
			{
				if (touchingBall)
				{
					waitingAirBall = 0f;

					Referee.@_.SetLastTouch(this, false, true);

					if (captain.isHuman)
						ReplaceMyself(_JoystickControl_(false));
					else
						ReplaceMyself(_InPossessionAI_(false));

					yield break;
				}
				else
				{
					if (ballDistance < 0.6f)
					{
						var p = Ball.@_.pos;

						if (p.y < 2f)
						{
							// A low, fast ball (horizontal speed over 16) within 0.6 is deflected,
							// and the player pauses for 0.25 s.
							if (Ball.@_.vel.ZeroY().magnitude > 16f)
							{
								Ball.@_.SetVelocity(DeflectBall(Ball.@_.pos - pos, 1.4f));
								yield return _Pause_(0.25f);
							}
						}
					}
				}
	        }

			// Compares with the best-ranked teammate not already chasing. On a first loss that
			// teammate's intercept data is refreshed, and the check is repeated before giving up.
			var best = captain.GetNonChaserByInterceptRank(0, false);

	        if (best != null)
	        {
	        	if (!isBetterInterceptor(best, 1.1f))
				{
					best.UpdateInterceptCalculationNow();
				}

				var t = Platform.gameTime - startTime;

				// Gives up only after 0.25 s of chasing, and only if the ball is beyond 3 or
				// moving roughly in the player's own direction.
				if (!isBetterInterceptor(best, 1.1f) && t > 0.25f && (ballDistance > 3f || Vector3.Dot(Ball.@_.vel, vel) > 0))
				{
					break;
				}
	        }

			yield return null;
		}
	}

	/// <summary>
	/// Follows a target recomputed each frame by `f`. It never ends on its own. After the first
	/// stop, pace is halved for the rest of the routine.
	/// </summary>
	public
	System.Collections.IEnumerable _TrackToPosition_(Func<Vector3> f)
	{
		OnExit(() =>
			{
				playerPlatform.AnimNormal();
				return true;
		});

		yield return initialised;

		var reached = false;
		
		while (Loop())
		{
			var d = f();
			
			var speed	= RunTowardsAndStop(d, false, reached ? pace*0.5f : pace, pace/3, 5, 6);
			
			if (speed < 0.3f)
			{
				vel = Vector3.zero;
				reached = true;
				}
				

			yield return null;
		}
	}

	public
	System.Collections.IEnumerable _RunToPosition_(Vector3 d)
	{
		OnExit(() =>
			{
				playerPlatform.AnimNormal();
				return true;
			}
		);

		yield return initialised;

		// Finishes one frame after speed drops below 0.3, then zeroes velocity.
		while (Loop())
		{
			var speed = RunTowardsAndStop(d, false, 5f);

			if (speed < 0.3f)
			{
				yield return null;
				break;
			}

			yield return null;
		}

		vel = Vector3.zero;
	}

	public
	System.Collections.IEnumerable _URunToPosition_(Vector3 d)
	{
		OnExit(() =>
			{
				playerPlatform.AnimNormal();
				return true;
			}
		);

		// These `_U` variants report that they cannot be interrupted and yield `immediate` rather
		// than `initialised` before delegating.
		OnInterruptableQuery(() => false);

		yield return immediate;

		yield return _RunToPosition_(d);
	}

	public
	System.Collections.IEnumerable _RunToPosition_(Vector3 d, Vector3 face)
	{
		yield return initialised;

		while (Loop())
		{
			var speed = RunTowardsAndStop(d, false, 5f);

			if (speed < 0.3f)
			{
				yield return null;
				break;
			}

			yield return null;
		}

		vel = Vector3.zero;
		facing = face;
	}

	
	public
	System.Collections.IEnumerable _URunToPosition_(Vector3 d, Vector3 face)
	{
		OnExit(() =>
			{
				playerPlatform.AnimNormal();
				return true;
			}
		);

		OnInterruptableQuery(() => false);

		yield return immediate;

		yield return _RunToPosition_(d, face);
	}

	public
	System.Collections.IEnumerable _RunToPosition_(Vector3 d, Vector3 face, float speed)
	{
		yield return initialised;

		while (Loop())
		{
			var sp = RunTowardsAndStop(d, false, speed);

			if (sp < 0.3f)
			{
				yield return null;
				break;
			}

			yield return null;
		}

		vel = Vector3.zero;
		facing = face;
	}

	public
	System.Collections.IEnumerable _URunToPosition_(Vector3 d, Vector3 face, float speed)
	{
		OnInterruptableQuery(() => false);

		yield return immediate;

		yield return _RunToPosition_(d, face, speed);
	}

	public
	System.Collections.IEnumerable _RunToBall_(float speed = -1f)
	{
		yield return initialised;

		while (Loop())
		{
			// A `speed` of zero or less means the player's normal pace.
			var sp = RunTowards(Ball.@_.pos, speed>0f ? speed : pace);

			if (sp < 0.3f)
			{
				break;
			}

			yield return null;
		}

		vel = Vector3.zero;
	}

	public Vector3 GetTacticalPosition()
	{
		return captain.GetTacticalPosition(this);
	}
	
	/// <summary>
	/// Limits the target's z to the line formed by the furthest opposing player (ignoring `spot` 0)
	/// in this team's attacking direction. The line starts at 0, so when playing upwards it is
	/// never below 0. For example, opponents at z 10 and 25 give a line at 25, and a target at z 30
	/// becomes 25.
	/// </summary>
	private Vector3 ModifyPositionOffsideMitigation(Vector3 target)
	{
		if (Captain.away.noPlayers == false)
		{
			float against_offside = 0.0f;
			bool reverse = captain.playUpwards;

			for (Player p = captain.other.GetNextPlayer(null); p != null; p = captain.other.GetNextPlayer(p))
			{
				if (p.spot == 0)
				{
					continue;
				}

				if (reverse)
				{
					if (p.pos.z > against_offside)
					{
						against_offside = p.pos.z;
					}
				}
				else
				{
					if (p.pos.z < against_offside)
					{
						against_offside = p.pos.z;
					}
				}
			}

			if (reverse)
			{
				if (target.z > against_offside)
				{
					target.z = against_offside;
				}
			}
			else
			{
				if (target.z < against_offside)
				{
					target.z = against_offside;
				}
			}
		}

		return target;
	}

	public
	System.Collections.IEnumerable _RunToTacticalPosition_()
	{
		OnExit(() =>
			{
				playerPlatform.AnimNormal();
				return true;
			}
		);

		yield return initialised;
		
		// The routine asserts the player is free of possession, busy, joystick and lock states
		// before moving.
		if (Master.@_.currentPossessor == this) throw new Exception(this + " is marked as in possession, but is in _RunToTacticalPosition_");
		if (busy) throw new Exception(this + " is marked as busy, but is in _RunToTacticalPosition_");
		if (joyLock) throw new Exception(this + " is marked as joyLock, but is in _RunToTacticalPosition_");
		if (joyBlock) throw new Exception(this + " is marked as joyBlock, but is in _RunToTacticalPosition_");
		if (captain.joyPlayer == this) throw new Exception(this + " is joystick controlled, but is in _RunToTacticalPosition_");
		

		var target = captain.GetTacticalPosition(this);

		while (Loop())
		{
			if (Master.@_.currentPossessor == null || (Master.@_.currentPossessor.pos - pos).magnitude > 3f)
			{
				// Away from the possessor, work is staggered by `spot` over a 22-frame cycle. The
				// target is recomputed 11 frames before this player's move frame; for spot 3,
				// recompute happens at frame%22 == 14 and the move at frame%22 == 3.
				if ((Frame.frameCount+11)%22==spot)
				{
					target = captain.GetTacticalPosition(this);
					target = ModifyPositionOffsideMitigation(target);
				}

				if (Frame.frameCount%22 != spot)
				{
					yield return null;
					continue;
				}
			}

			RunToTacticalPosition(target);
			yield return null;
		}
	}

	/// <summary>
	/// Speed scale `v` is clamp01(distance/3 + 0.2), measured to the unadjusted target. A distance
	/// of 1.5 gives 0.7, and 2.4 or more gives full pace.
	/// </summary>
	public void RunToTacticalPosition(Vector3 target)
	{
		var modified = ModifyPositionOffsideMitigation(target);
		var target2 = GetAvoidanceTargetPos(modified);

		var v = Mathf.Clamp01((target - pos).magnitude/3 + 0.2f);

		var speed = RunTowardsAndStop(target2, false, v*pace, v*pace/3, 5, 6);
		

		if (speed < 0.3f)
		{
			vel = Vector3.zero;
			FaceBall();
		}
	}

	/// <summary>
	/// When a teammate has the ball, bends a run so it keeps `exclusionRadius` from that possessor
	/// (`ballpos` is the possessor's position). Runs away from the possessor, or ending short of
	/// it, are left unchanged.
	/// </summary>
	public Vector3 GetAvoidanceTargetPos(Vector3 target, float exclusionRadius = 3)
    {
		if (Master.@_.currentPossessor == null || Master.@_.currentPossessor.captain != captain)
            return target;

        float exclusionRadSq = exclusionRadius * exclusionRadius;
		Vector3 ballpos = Master.@_.currentPossessor.pos;
		Vector3 dirAway = target - pos;
		Vector3 dirCheck = ballpos - pos;
		
		if (Vector3.Dot(dirAway, dirCheck) < 0)
			return target;
		
		if (dirAway.sqrMagnitude < dirCheck.sqrMagnitude - exclusionRadSq)
			return target;

		if (Ball.@_.vel.magnitude > 5f) 
		{
		// With the ball moving fast, the closest point of the run to the possessor is found by
		// projection. If that point lies inside the radius, the target is pushed out onto the
		// circle.
		Vector3 proj = Vector3.Project(dirCheck, dirAway);
		Vector3 projPos = pos + proj;
		Vector3 avoidVec = projPos - ballpos;

			if (avoidVec.sqrMagnitude < exclusionRadSq)
				return ballpos + avoidVec.normalized * exclusionRadius;
			}
		else
		{
		// Otherwise only the player's current position is checked against the radius.
		Vector3 avoidVec = pos - ballpos;
		
			if (avoidVec.magnitude < exclusionRadius)
				return ballpos + avoidVec.normalized * exclusionRadius;
			}
			
        return target;
	}
	

	public
	System.Collections.IEnumerable _RunToTacticalPositionInSetPlay_()
	{
		yield return initialised;

		if (Master.@_.currentPossessor == this) throw new Exception(this + " is marked as in possession when not");

		var target = captain.GetTacticalPosition(this);
		target = ModifyPositionOffsideMitigation(target);

		// The closure rewrites the captured `target` every 20 frames on this player's `spot`.
		// Offside mitigation applies only to the first target.
		yield return _TrackToPosition_(() =>
		{
			if (Frame.frameCount % 20 == spot)
			{
				target = captain.GetTacticalPosition(this);
			}

			return target;
		});
	}


	/// <summary>
	/// Idles each frame until `Loop()` ends the routine.
	/// </summary>
	public
	System.Collections.IEnumerable _WaitForGo_()
	{
		yield return initialised;

		while (Loop())
		{
			yield return null;
		}
	}
}
}
