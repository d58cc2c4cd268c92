/*
 * Drives a player's AI: coroutine procs that decide and carry out shots, clears, passes, dribbles,
 * pass receiving and keeper moves, plus pitch-boundary helpers. The procs register their handlers,
 * yield ProcThread.initialised, then most of them run frame by frame while Loop() holds. The
 * captain's lastAIDecision is the shared decision record. Decision helpers stamp it with an owner,
 * time and frame. _TouchingBallAI_ polls it, copies it into finalAIDecision and runs _AIShoot_,
 * _AIClear_ or _AIPass_. Each of those sets busy, traps the ball, kicks it, clears Master's
 * possessor and sends LosePossession. _ReceivePassAI_ then reads the pass point and timing that
 * _AIPass_ stored.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Game
{
	public partial class Player : Entity
	{
		// ### Decision Functions #########################################################

		void ClearDecision() {
			// Owner, time and frame are stamped so that _TouchingBallAI_ can set aside a decision
			// made for another player, or one older than 2 seconds.
			captain.lastAIDecision.decision = Action.Clear;
			captain.lastAIDecision.aiOwner = this;
			captain.lastAIDecision.aiDecisionTime = Platform.gameTime;
			captain.lastAIDecision.aiDecisionFrame = Frame.frameCount;
		}

		void ShootDecision() {
			captain.lastAIDecision.decision = Action.Shoot;
			captain.lastAIDecision.aiOwner = this;
			captain.lastAIDecision.aiDecisionTime = Platform.gameTime;
			captain.lastAIDecision.aiDecisionFrame = Frame.frameCount;
		}

		// ###############################################################################
		
		IEnumerable _ChooseAction_DribbleCalibration_() {
			yield return ProcThread.initialised;
			while(Loop()) {
				// Issues a full-pace dribble decision on every frame, with no search.
				DribbleDecision(pace);
				yield return null;
			}
		}
		
		IEnumerable _ChooseAction_DribbleTest_() {
			yield return ProcThread.initialised;
			while(Loop()) {
				Vector3 target = captain.targetGoalPosition;
				// single shot spot selection
				AIActionLogic.currentPlayerDebug = this;
				
				// Slow dribble
				yield return AIActionLogic._InterceptTimeSearch_(this, pace, 0.1f, 0, 7);
				// A found index of zero or more means the search found a slot. The full-pace
				// search runs first, then the search at 0.75 of pace; if neither finds one, no
				// decision is made.
				if(AIActionLogic.dribbleSearchState.found >= 0) {
					DribbleDecision(pace); yield return null; continue;
				}
				
				// Scoop dribble
				yield return AIActionLogic._InterceptTimeSearch_(this, pace * 0.75f, 0.1f, 0, 31);
				if(AIActionLogic.dribbleSearchState.found >= 0) {
					DribbleDecision(pace * 0.75f); yield return null; continue;
				}
				
				// fall back to clear
				NoDecision();
				yield return null;
			}
		}
		
		bool ShouldIShoot() {
			float distToGoal = (this.pos - captain.targetGoalPosition).magnitude;
			// Inside 12 units of the target goal the answer is always yes.
			if(distToGoal < 12f) {
				return true;
			}

			// distance from threshold
			distToGoal -= 12f;
			// The random roll runs at most every 0.25 s (1/4). Between rolls the method returns
			// false even when the distance would allow a shot.
			if(Platform.gameTime - lastShootCheck > 1.0f / 4) {
				lastShootCheck = Platform.gameTime;
				// Example: at 17 units the excess d is 5. A coin flip must pass and rand^4·30 must
				// exceed 5, so rand must be above (1/6)^¼ ≈ 0.64. For a uniform rand that gives
				// about an 18% chance per roll. At d ≥ 30 the answer is no.
				if(distToGoal < 30f
				   && Platform.rand() < 0.5f
				   && Mathf.Pow(Platform.rand(), 4f) * 30f > distToGoal) {
					return true;
				}
			}
			return false;
		}
		
		bool ShouldIShootInsteadOfClear() {
			float distToGoal = (this.pos - captain.targetGoalPosition).magnitude;
			return distToGoal < 20f;
		}
		
		// ### General ######################################################

		[System.Diagnostics.Conditional("DEBUG_FACILITIES")]
		public void LogDebugMessage(string s) {
			// Because of the Conditional attribute, calls to this method are compiled out unless
			// DEBUG_FACILITIES is defined.
			playerPlatform.LogDebugMessage(s);
		}

		public bool IsOutsidePitch(float margin = 0f) {
			return !Master.WithinPitchBounds(pos, margin);
		}

		public bool IsGoingOutsidePitch(float margin = 0.2f) {
			return IsGoingOutsidePitch(vel, margin);
		}

		public bool IsGoingOutsidePitch(Vector3 velocity, float margin = 0.2f) {
			if(IsOutsidePitch())
				return true;

			// Takes pitchWidth as the half-width: this is the signed distance from pos.x to the
			// side line on the player's own side. Mathf.Sign returns 1 for zero, so a zero
			// velocity component counts as heading toward a positive-side line.
			float distToX = Tunables.pitchWidth * Mathf.Sign(pos.x) - pos.x;
			if(Mathf.Abs(distToX) < margin && Mathf.Sign(velocity.x) == Mathf.Sign(distToX))
				return true;

			// Applies the same test to the end lines, using pitchLength as the half-length.
			float distToZ = Tunables.pitchLength * Mathf.Sign(pos.z) - pos.z;
			if(Mathf.Abs(distToZ) < margin && Mathf.Sign(velocity.z) == Mathf.Sign(distToZ))
				return true;

			return false;
		}
	
		IEnumerable _AIShoot_(bool sendMessage = true, bool miss = false, bool noPause = false) {
			// Clearing busy in OnExit releases the player however the proc ends.
			OnExit(() => {
				busy = false;
				return true;
			});

			this.busy = true;
			yield return ProcThread.initialised;
			
			// team[0] of the other side is taken to be the goalkeeper.
			Player goalkeeper = captain.other.team[0];
			// When the keeper is nearer the halfway line than the shooter, the shot goes at the
			// goal centre.
			bool goalieBehind = Mathf.Abs(goalkeeper.pos.z) < Mathf.Abs(pos.z) ||
				(goalkeeper.pos.z > 0f && captain.other.playUpwards);
			
			Vector3 centre = captain.targetGoalPosition;
			Vector3 target;
			if(!goalieBehind) {
				// Predicts the keeper 0.5 s ahead and projects that point onto the goal line,
				// clamped between the posts. goalL and goalR sit 0.1 inside the posts.
				Vector3 pr = captain.other.team[0].pos + captain.other.team[0].vel * 0.5f;
				pr.z = captain.targetGoalPosition.z;
				pr.x = Mathf.Clamp(pr.x, -Tunables.goalHalfWidth, Tunables.goalHalfWidth);

				Vector3 goalL = centre + Vector3x.X * (-Tunables.goalHalfWidth + 0.1f);
				Vector3 goalR = centre + Vector3x.X * ( Tunables.goalHalfWidth - 0.1f);

				bool onSideL = Vector3x.CrossY(pr - pos, goalL - pos) < 0f;
				bool onSideR = Vector3x.CrossY(pr - pos, goalR - pos) > 0f;
				// The sign of the cross product picks the post on the open side. The slerp then
				// blends from the keeper direction toward that post; a RandNorm value in −1..1
				// maps to a fraction of 0..1.
				bool onSideC = Vector3x.CrossY(pr - pos, centre - pos) > 0f;

				Vector3 chip;
				// central
				if(onSideC) {
					chip = Vector3.Slerp(pr - pos, goalR - pos, (Platform.RandNorm(3) + 1.0f) / 2);
				} else {
					chip = Vector3.Slerp(pr - pos, goalL - pos, (Platform.RandNorm(3) + 1.0f) / 2);
				}
				chip = chip.Round(1000f);
				// Extends the chosen direction to the line through the goal along X. If the two
				// are parallel (NaN) or the hit lies past the side line, the aim falls back to the
				// side line at the goal's z.
				target = Intersects.LineLineIntersect(pos, chip, captain.targetGoalPosition, Vector3x.X);
				if(float.IsNaN(target.x) || Mathf.Abs(target.x) > Tunables.pitchWidth) {
					target = new Vector3(Mathf.Sign(chip.x) * Tunables.pitchWidth, 0f, captain.targetGoalPosition.z);
				}
			} else {
				target = (centre);
			}

			// The aim height is goalHeight/3 plus a random spread of ±goalHeight/3. A miss forces
			// the height to 5.
			target.y = Platform.randPlusMinus(Tunables.goalHeight / 3) + Tunables.goalHeight / 3;
			
			if(miss) {
				target.y = 5f;
			}
			
			// AI error
			Vector3 D = target - pos;
			// The yaw and pitch errors are in degrees, scaled by the player's attributes. The
			// pitch axis P is rebuilt after the yaw so that the tilt stays perpendicular to the
			// new direction.
			float deviation = Platform.RandNorm(playerAttributes.shootingDirectionalErrorXZ) * 45; // 45
			float deviationy = Platform.RandNorm(playerAttributes.shootingDirectionalErrorY) * 15;
			float swerve = Platform.RandNorm(6) * 300;
			float swervey = Platform.RandNorm(6) * 300;
			// The swerve vector W uses the sideways axis of the shot before any error, plus a
			// vertical part, and goes to ShootBall as its third argument.
			Vector3 WP = Vector3.Cross(D, Vector3x.Y).normalized;
			Vector3 W = Vector3x.Y * swervey + WP * swerve;
			D = Quaternion.Euler(0f, deviation, 0f) * D;
			Vector3 P = Vector3.Cross(D, Vector3x.Y).normalized;
			D = Quaternion.AngleAxis(deviationy, P) * D;
			target = pos + D;
			float dist = D.magnitude;
			Vector3 perp = D.Rot90().normalized;
			// Facing is changed only for a direction that isn't near zero, so an almost zero
			// vector is never normalised.
			if(dist > 0.01f) {
				facing = D.ZeroY().normalized;						
			}

			yield return _TrapAI_(0.2f);
			
			playerPlatform.AnimGoalKick();
			Referee.@_.SetLastTouch(this);
			// The second argument grows with distance: a 26-unit shot passes 1.
			Ball.@_.ShootBall(target, dist / 26f, W);
			Master.@_.ClearPossessor(this);

			if(!noPause) {
				yield return _PauseWait_(.25f);
			}

			if(sendMessage) {
				SendMessage(this, new Messages.LosePossession(), false);
			}
		}

		void ClearKick() {
			// ### Decide where to hit it ############
			Vector3 target = captain.targetGoalPosition;
			
			// Offsets the target goal by ±25 in x and by 13 along z (+13 when the team doesn't
			// play upwards, −13 when it does), with ±5 of jitter.
			target += new Vector3(Platform.randPlusMinus(25f), 0f, (!captain.playUpwards ? 1 : -1) * 13 + Platform.randPlusMinus(5f));
			
			Vector3 distToTargetGoal = pos - captain.targetGoalPosition;
			// Within 25 units of the target goal, the x spread is cut to a fifth.
			if(distToTargetGoal.magnitude < 25f) {
				target.x *= 0.2f;
				target.y = 2f;
			}
			// if close to other goal, opposite direction
			Vector3 distToTarget = (target - pos);
			// Mirrors x when the chosen point is within 30 units, sending the clear across to the
			// other side.
			if(distToTarget.magnitude < 30f) {
				target.x = target.x * -1f;
			}
			
			// ### Execute kick #####################
			Vector3 D = Vector3.ClampMagnitude(target - pos, 60f);
			target = pos + D;
			float dist = D.magnitude;
			Vector3 perp = D.Rot90().normalized;
			if(dist > 0.01f) {
				facing = D.ZeroY().normalized;
			}
			playerPlatform.AnimKick();
			// Aims at the midpoint of the clamped kick, so the ball flies half that distance.
			target = (target - pos) / 2f + pos;

			// more realistic
			float ballHeight = Mathf.Clamp01((Vector3.Distance(this.pos, captain.targetGoalPosition) - 15f) / 35f);
			target.y = ballHeight * ballHeight * 4f + 1f + Platform.randPlusMinus(3f);
			dist = (target - pos).magnitude;
			// The spin combines a random sideways part of ±80 along perp with a vertical part of
			// ±40.
			Ball.@_.ShootBall(target, dist / 25f, perp * Platform.randPlusMinus(80f) + Vector3x.Y * Platform.randPlusMinus(40f));
		}

		IEnumerable _AIClear_(bool sendMessage = true) {
			OnExit(() => {
				playerPlatform.AnimNormal();
				busy = false;
				return true;
			});
			
			this.busy = true;
			yield return ProcThread.initialised;
			
			yield return _TrapAI_(0.2f);
			
			Referee.@_.SetLastTouch(this);
			ClearKick();
			Master.@_.ClearPossessor(this);
			
			// The clearer keeps possession state for 0.5 s before LosePossession is sent.
			yield return _PauseWait_(0.5f);

			if(sendMessage) {
				SendMessage(this, new Messages.LosePossession(), false);
			}
		}

		IEnumerable _AIPass_() {
			OnExit(() => {
				playerPlatform.AnimNormal();
				busy = false;
				return true;
			});
			
			this.busy = true;
			yield return ProcThread.initialised;
			
			// ### Make a final selection of target point #################
			Vector3 target = captain.finalAIDecision.aiPassPoint;

			Vector3 D = target - Ball.@_.pos;
			
			FacePosition(target);
			
			// player direction error
			D = Quaternion.AngleAxis( Platform.RandNorm(playerAttributes.passingDirectionalError) * 45, Vector3x.Y) * D;
			float len = D.magnitude * (1f + Platform.RandNorm(playerAttributes.passingStrengthError) * 0.3f);
			D = D.normalized * len;
			// The perturbed point is written back, so the receiver runs to where the ball will
			// actually go.
			captain.finalAIDecision.aiPassPoint = Ball.@_.pos + D;
			
			// ### Wait for ball to arrive, then kick it ##################
			float t = (Platform.RandNorm(3) + 1) * playerAttributes.passingTime;
			yield return _TrapAI_(t);
			playerPlatform.AnimKick();

			// aiPassTime is passed through as the flight argument. aiPassStart is stamped only
			// after the kick, which gives _ReceivePassAI_ its time reference.
			Ball.@_.ShootBall(Ball.@_.pos + D, captain.finalAIDecision.aiPassTime, Vector3.zero);
			captain.finalAIDecision.aiPassStart = Platform.gameTime;

			Master.@_.ClearPossessor(this);
			// Possession moves to the receiver at once, before the ball arrives; _ReceivePassAI_
			// throws if Master disagrees.
			Master.@_.SetPossessor(captain.finalAIDecision.aiPassReceiver, false, true);
			SendMessage(captain.finalAIDecision.aiPassReceiver, new Messages.ReceivePass(), false);
			yield return _Pause_(0.2f);
			SendMessage(this, new Messages.LosePossession(), false);
		}
		
		IEnumerable _ReceivePassAI_() {
			OnExit(() => {
				// passInProgress stays true for the whole receive and is reset on any exit.
				captain.passInProgress = false;
				return true;
			});
			
			yield return ProcThread.initialised;
			captain.passInProgress = true;
			float aiPassStart = 0f;
			float aiPassTime = 0f;
			Vector3 aiPassPoint = Vector3.zero;
			// Copies the pass data from finalAIDecision, which _AIPass_ wrote before handing over
			// possession.
			aiPassStart = captain.finalAIDecision.aiPassStart;
			aiPassTime = captain.finalAIDecision.aiPassTime;
			aiPassPoint = captain.finalAIDecision.aiPassPoint;
			
			float startTime = Platform.gameTime;
			bool headingToTarget = true;
			while(Loop()) {
				if(Master.@_.currentPossessor != this) {
					throw new System.Exception("ERROR: possessor master is not in sync: "+captain.side+" "+spot);
				}
				
				// switch if something unexpected happened
				if(touchingBall) {
					Referee.@_.SetLastTouch(this, false);
					startTime = Platform.gameTime;
					yield break;
				}
				
				if(headingToTarget) {
					float remaining = aiPassStart + aiPassTime - Platform.gameTime;
					if(remaining <= 0f) {
						headingToTarget = false;
					} else {
						// don't get too close though
						float alpha = (aiPassPoint - pos).magnitude / remaining;
						float dist = RunTowards(aiPassPoint, alpha);
						// Stops running to the pass point once an intercept exists and the player
						// is within 0.5 units of that point.
						if(interceptTime > 0 && dist < 0.5f) {
							headingToTarget = false;
						}
					}
				}
				
				// After the arrival time passes, the receiver chases the intercept point, or the
				// ball itself if no intercept exists. The chase gives up 3 s after the proc
				// started.
				if(!headingToTarget) {
					UpdateInterceptCalculationNow();
					if(interceptTime > 0) {
						RunTowards(interceptPosition);
					} else {
						RunTowards(Ball.@_.pos);
					}
					if(Platform.gameTime - startTime > 3f){
						break;
					}
				}
				
				yield return null;
			}
		}
		
		IEnumerable _TouchingBallAI_() {
			// When knocked, the current sub-proc is ended and a 0.5 s knocked-off proc runs with
			// the knocker.
			On(typeof(Messages.KnockedYou),(m) => {
				Player k = ((Messages.KnockedYou)m).knocker;
				TerminateSubProc(true);
				AddProc(_PossessorKnocked_(0.5f, k));
				return true;
			});			
			
			OnExit(() => {
				currentMaxSpeed = pace * 1f;
				return true;
			});
			Referee.@_.SetLastTouch(this, false);
			yield return ProcThread.initialised;
			
			bool previousSticky = false;
			Referee.@_.SetLastTouch(this, false);
			float touchStartTime = Platform.gameTime;
			while(Loop()) {
				bool strafe = false;
				// The touch ends once the ball is beyond farTouch + 0.5 or higher than farTouchY.
				if(ballDistance >= Tunables.farTouch + 0.5f || Ball.@_.pos.y >= Tunables.farTouchY)
					yield break;
				
				if(Master.@_.currentPossessor != this)
					throw new System.Exception("ERROR: possessor master is not in sync");

				// Decision making process for player controlled players
				// ### AI Decisions #####################################################
				if((Platform.gameTime - captain.lastAIDecisionTime).Round(1000f) > 0.25f) {
					// A decision owned by another player becomes None; one with no owner is
					// accepted.
					if(captain.lastAIDecision.aiOwner != this && 
						captain.lastAIDecision.aiOwner != null) {
						captain.lastAIDecision.decision = Action.None;
					}
					
					Action action = captain.lastAIDecision.decision;
					
					// quick fail-safe
					if((Platform.gameTime - captain.lastAIDecision.aiDecisionTime) > 2f)
						action = Action.None;
					
					switch(action) {
					// Strafe and Dribble only set the stick direction toward aiPassPoint and the
					// speed, then carry on dribbling. Strafe moves without turning the body first.
					case Action.Strafe:
						aiStick = (captain.lastAIDecision.aiPassPoint - pos).normalized;
						aiSpeed = captain.lastAIDecision.aiDribbleSpeed;
						captain.lastAIDecisionTime = Platform.gameTime;
						captain.lastAIDecisionFrame = Frame.frameCount;
						captain.lastAIDecision.decision = action;
						captain.finalAIDecision = captain.lastAIDecision;
						strafe = true;
						break;
					case Action.Dribble:
						aiStick = (captain.lastAIDecision.aiPassPoint - pos).normalized;
						aiSpeed = captain.lastAIDecision.aiDribbleSpeed;
						captain.lastAIDecisionTime = Platform.gameTime;
						captain.lastAIDecisionFrame = Frame.frameCount;
						captain.lastAIDecision.decision = action;
						captain.finalAIDecision = captain.lastAIDecision;
						previousSticky = true;
						break;
					case Action.None:
						// With no usable decision, the player traps the ball for 0.25 s and the
						// proc ends.
						yield return _TrapAI2_(0.25f);
						yield break;
					case Action.Pass:
						// A pass runs only when the receiver is interruptible; otherwise the proc
						// ends without kicking.
						if(captain.lastAIDecision.aiPassReceiver.interruptible) {
							captain.lastAIDecision.decision = Action.None;
							captain.lastAIDecisionTime = Platform.gameTime;
							captain.lastAIDecisionFrame = Frame.frameCount;
							captain.lastAIDecision.decision = action;
							captain.finalAIDecision = captain.lastAIDecision;
							yield return _AIPass_();
						}
						yield break;
					case Action.Clear:
						captain.lastAIDecision.decision = Action.None;
						captain.lastAIDecisionTime = Platform.gameTime;
						captain.lastAIDecisionFrame = Frame.frameCount;
						captain.lastAIDecision.decision = action;
						captain.finalAIDecision = captain.lastAIDecision;

						yield return _AIClear_();
						yield break;
					case Action.Shoot:
						captain.lastAIDecision.decision = Action.None;
						captain.lastAIDecisionTime = Platform.gameTime;
						captain.lastAIDecisionFrame = Frame.frameCount;
						captain.lastAIDecision.decision = action;
						captain.finalAIDecision = captain.lastAIDecision;
						
						yield return _AIShoot_();
						yield break;
					default:
						throw new System.Exception("Unhandled AI decision");
					}
				}
				
				if(ballDistance > Tunables.@_.dribbling.disengageDistance) {
					break;
				}
				
				// The target velocity, used below to tell when turning or strafing has finished.
				Vector3 velocity = aiStick * aiSpeed;
				// we touch the ball once each step in the first loop, then continue to sync with ball in outer loop
				while(Loop()) {
					if(!touchingBall) {
						yield break;
					}
					
					// The body turns at most 0.2 rad per frame toward aiStick. Within 5° it gives
					// one more run input and leaves the inner loop.
					if(!strafe) {
						// turning to face aiStick
						if(aiStick.magnitude > 0.01f)
							facing = Vector3.RotateTowards(facing, aiStick, 0.2f, 1f).normalized;
						// have we turned enough to break out of loop
						if(Vector3.Angle(facing, aiStick) < 5f) {
							InputMoveRunAI(aiSpeed, facing);
							break;
						}
						InputMoveRunAI(aiSpeed, facing);
					} else {
						// In a strafe, the velocity direction is turned instead of the facing.
						Vector3 currentDirection = vel.normalized;
						if(aiStick.magnitude > 0.01f)
							currentDirection = Vector3.RotateTowards(currentDirection, aiStick, 0.2f, 1f).normalized;
						InputMoveRunAI(aiSpeed, currentDirection, true);
					}
					
					// have we finished turning / strafing
					if((velocity - vel).magnitude < 0.1f) {
						break;
					}
					
					// Each turning frame also kicks the ball along, passing 1 where the outer loop
					// passes 0.
					DribbleBallKick(ref previousSticky, 1, 1f);
					
					// sync ball with player for continued walking and making another decision
					yield return null;
				}

				// sync ball with player for continued walking and making another decision
				if(ballDistance > Tunables.@_.dribbling.disengageDistance) {
					break;
				}
				
				// The returned distance doubles as a disengage test after the kick.
				float dist = DribbleBallKick(ref previousSticky, 0, 1f);
				if(dist > Tunables.@_.dribbling.disengageDistance) {
					break;
				}
				yield return null;
			}
			
			// Also reset here, so a normal finish leaves the player at full pace.
			currentMaxSpeed = pace * 1f;
		}
		
		public float TimeToNextTouch(float x, float ballHeight) {
			// Below 6 units a fixed 0.2 is returned.
			if(x < 6f)
				return 0.2f;
			x = Mathf.Clamp(x, 6f, 15f);
			const float gradient = 0.027f;
			const float offset = 0.83f;
			// Linear in distance, clamped to 6..15, then scaled up by ball height. Example: x = 10
			// and h = 0.3 give 1.1 · 1.1 = 1.21.
			float distFact = gradient * x + offset;
			float heightFact = 1f + ballHeight / 3;
			return distFact * heightFact;
		}
		
		public IEnumerable _KeeperChaseBall_() {
			On(typeof(Messages.Player_GoToBaseState), m => {
				return true;
			});
			
			OnExit(() => {
				playerPlatform.AnimNormal();
				return true;
			});
			
			yield return ProcThread.initialised;
			
			while(true) {
				// stop being whacky
				if((Ball.@_.pos.z < 0) ^ (!this.captain.playUpwards)) {
					yield return _KeeperChaseBall2_();
				} else {
					Vector3 pw = captain.GetTacticalPosition(this);
					if(RunTowardsAndStop(pw, false, 5f) < 0.1f) {
						vel = Vector3.zero;
						this.FaceBall();
					}
				}
				yield return null;
			}
		}

		public IEnumerable _KeeperPanicDive_() {
			// Returning false keeps the dive from being interrupted.
			OnInterruptableQuery(() => {
				return false;
			});

			yield return ProcThread.initialised;

			float dist = 999999f;
			int best = -1;
			Vector3 perp = Vector3.Cross(facing, Vector3x.Y);
			// The aim point is where the ball's path crosses the line through the keeper sideways
			// to its facing.
			Vector3 target = Intersects.LineLineIntersect(Ball.@_.pos, Ball.@_.vel, pos, perp);
			if(Mathf.Abs(captain.other.targetGoalPosition.z - pos.z) < 3) {
				if(captain.playUpwards) facing = Vector3x.Z;
				else facing = -Vector3x.Z;
			}
			// If that crossing lies behind the ball's travel, the ball's current position is used
			// instead.
			if(Vector3.Dot(target - Ball.@_.pos, Ball.@_.vel) < 0) target = Ball.@_.pos;
			// Each contact point of the dive animations is rotated into the keeper's facing and
			// offset by its position. The animation whose contact lands nearest the aim point is
			// chosen.
			for(int i = 0; i < UAnimData.orderedContacts.Length; i++) {
				int index = UAnimData.orderedContacts[i];
				Vector3 bp =
					(Quat.LookAt(facing, Vector3x.Y) *
						UAnimData.mDB.contacts[index].position).vec3 + pos;
				float d = Vector3.Distance(bp, target);
				if(d < dist) {
					dist = d;
					best = index;
				}
			}

			OneShotAnim_Thread animThread = new OneShotAnim_Thread(this, UAnimData.mDB.contacts[best].animIdx, false, false);
			AddThread(animThread);

			while(Loop()) {
				if(animThread.isCompleted)
					break;
				// A low ball within 0.75 units is deflected with factor 1.4. After that, the proc
				// only waits for the animation to finish.
				if(Ball.@_.pos.y < 2f && ballDistance < 0.75f) {
					float factor = 1.4f;
					Ball.@_.SetVelocity(DeflectBall(Ball.@_.pos - pos, factor));
					break;
				}
				yield return null;
			}
			
			while(Loop()) {
				if(animThread.isCompleted)
					break;
				yield return null;
			}

			playerPlatform.AnimNormal();
		}

		bool ballCloseToYHumanControlledPlayer {
			get {
				// True when the opponents' human-controlled player is within 2 units of the ball
				// and the ball is below 2 units high.
				return (captain.other.joyPlayer != null &&
					captain.other.joyPlayer.ballDistance < 2f &&
					Ball.@_.pos.y < 2f);
			}
		}
		
		bool HeaderDangerCheck() {
			bool danger = false;
			UAnimData.Solution best = UAnimData.SearchThread.@_.bestSolution;
			
			float ownInterceptTime = interceptTime;
			// Our arrival time is the best search solution's ball time when one exists, else
			// interceptTime. A negative value means no intercept, so every opponent qualifies.
			if(best != null) {
				ownInterceptTime = UAnimData.SearchThread.@_.bestSolution.ballTimeNow;
			}
			// Starts at team[1], leaving out team[0], and walks the opponents until GetNextPlayer
			// returns null.
			Player pl = captain.other.team[1];
			while(pl != null) {
				if(ownInterceptTime < 0 || pl.interceptTimeXZ < ownInterceptTime) {
					if(pl.ballDistance < 10) {
						Vector3 bPos = Ball.@_.FuturePosition(pl.interceptTimeXZ);
						if(bPos.y < 3f || Debugging.DAFy()) {
							// The ball at the opponent's arrival time is between 1.5 and 3 units
							// high, which is header height. The first such opponent decides the
							// result and ends the search.
							if(bPos.y > 1.5f) {
								// check who's taking possession
								if(decision == 2) {
									// compare clear
									if(solCopy.ballTimeNow > pl.interceptTimeXZ) {
										// check if clear is generally away from his goal
										if((solCopy.ballPos - pl.interceptPositionXZ).magnitude > 5f) {
											// danger enough
											danger = true;
										}
									}
								} else {
									// any header is dangerous
									danger = true;
								}
								break;
							}
						}
					}
				}
				pl = captain.other.GetNextPlayer(pl);
			}
			return danger;
		}
	}
}
