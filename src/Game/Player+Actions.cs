/*
 * Drives one footballer through set plays as coroutine procs: throw-ins, corners, kick-offs, goal
 * kicks, free kicks, penalties and defensive walls, plus a nested AI action chooser. Each proc
 * registers message handlers and an OnExit cleanup, yields `initialised` or `immediate`, then
 * chains sub-procs and yields null to wait a frame. The usual order is a non-interruptable prep
 * run to a spot, a wait for GameFlow_StartSetPlay, the kick by joystick for human captains or by
 * AI, a Referee_Go message, then a wait until someone else touches the ball. The player's busy,
 * joyLock and joyBlock flags, the possessor held by Master._ and the last touch held by Referee._
 * are set on the way in and restored in the OnExit blocks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Messages = Game.Messages;

namespace Game
{

    public partial class Player : Entity
    {
        /// <summary>
        /// Runs a throw-in for the player taking it. It holds possession through prep and an
        /// animation that grips the ball, then lets the human stick or a one-second random AI aim
        /// set the facing. After the release it sends Referee_Go and stays active until another
        /// player touches the ball.
        /// </summary>
        IEnumerable _TakeThrowIn_() // For player doing the throw-in
        {
            busy = true;
            // While the throw is in progress, SlideTackled and EndJoystickControl get handlers
            // that take no action beyond returning true.
            On(typeof(Messages.SlideTackled), m =>
            {
                return true;
            });
            On(typeof(Messages.EndJoystickControl), m =>
            {
                return true;
            });
            // Cleanup runs however the proc ends. The stick loop below writes
            // tacticalPositionOffset on both captains, so both are reset to zero here, or the
            // shift would linger after the throw.
            OnExit(() =>
            {
                captain.other.tacticalPositionOffset =
                    captain.tacticalPositionOffset = Vector3.zero;
                Master._.ClearPossessor(this);
                joyLock = false;
                joyBlock = false;
                busy = false;
                if (captain.joyPlayer == this)
                    captain.ClearJoyPlayer(false);
                // Drops any height gained during the throw animation back to y = 0.
                pos = pos.ZeroY();
                return true;
            });
            // Possession and last touch are claimed before the prep run. Last touch is set again
            // after prep, just before the throw animation starts.
            Master._.SetPossessor(this, true, true);
            Referee._.SetLastTouch(this, true, true);
            yield return initialised;
            yield return _TakeThrowIn_Prep_();
            Referee._.SetLastTouch(this, true, true);
            joyLock = true;
            // The one-shot throw-in animation runs on its own thread. _WaitTillBallHeld_ then
            // blocks until that animation reports the ball in hand.
            AddThread(new OneShotAnim_Thread(this, UPlayer.Anims.os_throwIn, true, true));
            yield return _WaitTillBallHeld_();
            // busy is cleared only while waiting for the start signal and is set again once the
            // set play begins.
            busy = false;
            yield return _WaitForMessage_(typeof(Messages.GameFlow_StartSetPlay));
            busy = true;

            var throwDir = Vector3.zero;
            // A human throw runs frame by frame until the execute input. throwDir keeps the value
            // from the last frame before the break.
            if (captain.joyPlayer == this)
            {
                while (Loop())
                {
                    var D = captain.input.stick[0].dir;

                    // Both captains share one smoothed offset that moves 5% of the remaining gap
                    // toward D * 20 each frame. With the stick held at (1,0,0) from zero, the x
                    // offset goes 1, then 1.95, and so on, approaching 20. This offset is what
                    // _SupportThrowIn_ and _DefendThrowIn_ use to widen their spacing.
                    captain.other.tacticalPositionOffset =
                        captain.tacticalPositionOffset +=
                        (D * 20f - captain.tacticalPositionOffset) * 0.05f;
                    var p = D;
                    // Stops the aim's x component from pointing away from x = 0. A thrower at
                    // negative x cannot aim further negative, and one at positive x cannot aim
                    // further positive.
                    if (pos.x < 0)
                        p.x = Mathf.Max(0, p.x);
                    else
                        p.x = Mathf.Min(0, p.x);
                    // With the stick near rest, or with all useful input removed by the clamp, the
                    // aim falls back to Vector3x.X scaled by -pos.x and normalized, so its sign
                    // follows the side the thrower stands on.
                    if (p.magnitude < 0.2f)
                        p = (Vector3x.X * -pos.x).normalized;
                    // Facing turns 10% of the way toward the aim each frame, so quick stick flicks
                    // are smoothed.
                    p = Vector3.Lerp(facing, p, 0.1f);
                    facing = p.normalized;

                    // Throw speed scales with stick deflection, with a floor of 5. A deflection of
                    // 0.5 gives 10, and 0.1 is raised to 5. A fixed upward component of 5 is added
                    // on Vector3x.Y.
                    var speed = Mathf.Max(D.magnitude * 20, 5f);
                    throwDir = facing * speed + Vector3x.Y * 5;

                    if (captain.input.CheckSetPlayExecute())
                        break;
                    yield return null;
                }
            }
            else
            {
                // For an AI thrower, aims for up to one second of game time at random angles
                // around the direction of the target goal. The angle is measured in degrees in the
                // x–z plane from atan2(z, x).
                var startTime = Platform.gameTime;
                Vector3 D = captain.targetGoalPosition - pos;
                float angleToGoal = Mathf.Atan2(D.z, D.x) * Mathf.Rad2Deg;
                // Limits are kept within 30 units of either end line. Within 5 units, the limit on
                // that side collapses to 0 degrees. Otherwise the defaults of ±70 degrees apply.
                float ourGoalDistance = 30f;
                float limit90 = 5f;
                var limitUp = 70f;
                var limitDown = -70f;
                if (pos.z > 0)
                {
                    // Near the positive end, y is the distance left to z = pitchLength. For y =
                    // 15, limitUp becomes asin(15 / 30) = 30 degrees. For y below 5 it becomes 0.
                    var y = Tunables.pitchLength - pos.z; // so this is the distance from goal
                    if (y < ourGoalDistance)
                    {
                        if (y < limit90)
                            limitUp = 0;
                        else
                            limitUp = Mathf.Asin(y / ourGoalDistance) * Mathf.Rad2Deg;
                    }
                }
                else
                {
                    // At the negative end, y comes out negative, so -y is the distance to the
                    // line. The asin of a negative ratio gives a negative limit; for -y = 15,
                    // limitDown is -30 degrees.
                    var y = -Tunables.pitchLength - pos.z;
                    if (-y < ourGoalDistance)
                    {
                        if (-y < limit90)
                            limitDown = 0;
                        else
                            limitDown = Mathf.Asin(y / ourGoalDistance) * Mathf.Rad2Deg;
                    }
                }
                // The limits were worked out for a thrower at negative x. On the positive-x side
                // they are mirrored with FlipSignedAngleAboutY.
                if (pos.x > 0)
                {
                    limitUp = FlipSignedAngleAboutY(limitUp);
                    limitDown = FlipSignedAngleAboutY(limitDown);
                }

                float targetAngle = angleToGoal;
                var targetDir = new Vector3(
                    Mathf.Cos(Mathf.Deg2Rad * targetAngle),
                    0,
                    Mathf.Sin(Mathf.Deg2Rad * targetAngle));

                // Each frame there is a 10% chance of a new target angle, which is angleToGoal
                // plus RandNorm(2) * 60. At negative x it is clamped between limitDown and
                // limitUp. At positive x, positive angles are clamped to [limitUp, 180] and others
                // to [-180, limitDown].
                while (Loop())
                {
                    if (Platform.gameTime - startTime > 1f)
                        break;
                    if (Platform.rand() < 0.1f) // 10% chance for direction a change - each frame
                    {
                        targetAngle = Platform.RandNorm(2) * 60f + angleToGoal;
                        if (pos.x < 0)
                            targetAngle = Mathf.Clamp(targetAngle, limitDown, limitUp);
                        else if (targetAngle > 0f)
                                targetAngle = Mathf.Clamp(targetAngle, limitUp, 180f);
                        else
                            targetAngle = Mathf.Clamp(targetAngle, -180, limitDown);
                    }
                    // targetDir is rebuilt every frame with a fresh random length of about 0.7.
                    // That length carries into the throw speed below. Facing slerps 10% toward it
                    // on the flat plane.
                    targetDir = new Vector3(
                        Mathf.Cos(Mathf.Deg2Rad * targetAngle),
                        0,
                        Mathf.Sin(Mathf.Deg2Rad * targetAngle)) * (Platform.randPlusMinus(0.3f) + 0.7f);
                    facing = Vector3.Slerp(facing, targetDir, 0.1f).ZeroY().normalized;
                    yield return null;
                }
                // The horizontal speed is 20 times the last random length; a length of 0.7 gives
                // 14. The upward speed is always 5.
                throwDir = targetDir.ZeroY() * 20f + Vector3x.Y * 5f;
            }

            // Letting the held animation continue makes the thrower release the ball. Velocity is
            // applied only after _WaitTillBallReleased_, so the ball leaves at the animation's
            // release point.
            playerPlatform.HoldOneShotAnim(false);
            yield return _WaitTillBallReleased_();
            Ball._.SetVelocity(throwDir);
            Master._.ClearPossessor(this);
            joyLock = false;
            // joyBlock stays set after the release until OnExit clears it. The thrower cannot be
            // steered while the throw finishes.
            joyBlock = true;
            if (captain.joyPlayer == this)
                captain.ClearJoyPlayer(false);
            SendMessage(Referee._, new Messages.Referee_Go());

            yield return _WaitForAnimation_();
            yield return _WaitForBallTouchedByAnother_();
            yield break;
        }

        /// <summary>
        /// Runs to a spot 3 units outside both pitch half-extents, at the corner on the ball's
        /// side, then faces the ball. pitchWidth and pitchLength are used as distances from the
        /// centre.
        /// </summary>
        IEnumerable _TakeCorner_Prep_()
        {
            OnInterruptableQuery(() => false);
            yield return initialised;
            var ballPos = Referee._.setPlayBallPosition;
            float x = ballPos.x > 0 ? Tunables.pitchWidth + 3f : -Tunables.pitchWidth - 3f;
            float z = ballPos.z > 0 ? Tunables.pitchLength + 3f : -Tunables.pitchLength - 3f;
            var takeFrom = new Vector3(x, 0, z);
            yield return _URunToPosition_(takeFrom);
            FaceBall();
        }

        /// <summary>
        /// Takes a corner. Humans kick through _JoystickControlSetPlayTaker_. The AI shoots at a
        /// randomised point in front of the far goal, then waits until another player touches the
        /// ball.
        /// </summary>
        IEnumerable _TakeCorner_()
        {
            OnExit(() =>
            {
                busy = false;
                joyBlock = false;
                constrainToPitch = true;
                return true;
            });


            // The corner spot lies outside the pitch, so pitch constraint is lifted until OnExit
            // restores it.
            constrainToPitch = false;
            yield return initialised;
            yield return _TakeCorner_Prep_();
            yield return _WaitForMessage_(typeof(Messages.GameFlow_StartSetPlay));
            Master._.SetPossessor(this, true, true);

            busy = true;

            if (captain.isHuman)
                yield return _JoystickControlSetPlayTaker_(Bridge.SetPlayKicks.Corner);
            else
            {
                yield return _RunToBall_();

                // The AI target sits cornerShotZTarget in from the positive end line. It is
                // randomised in x and z by the Tunables accuracies, then mirrored to the negative
                // end when the taker stands at negative z.
                var target = new Vector3(0, 0, Tunables.pitchLength - Tunables.cornerShotZTarget);
                target.x = target.x + Platform.randPlusMinus(Tunables.cornerShotXAccurracy);
                target.z = target.z + Platform.randPlusMinus(Tunables.cornerShotZAccurracy);

                if (pos.z < 0) target.z = target.z * -1;

                // Flight time is also randomised, by cornerShotDurationAccurracy around
                // cornerShotDuration.
                Ball._.ShootBall(target, Tunables.cornerShotDuration + Platform.randPlusMinus(Tunables.cornerShotDurationAccurracy), Vector3.zero);

                Referee._.SetLastTouch(this, true, true);
                Master._.ClearPossessor(this);
                // Referee_Go is sent half a second after the kick rather than at once.
                yield return _PauseWait_(0.5f, false); // Wait till ball goes out
                SendMessage(Referee._, new Messages.Referee_Go());
            }
            yield return _WaitForBallTouchedByAnother_();
        }

        /// <summary>
        /// Each frame, re-reads the kick-off tactical spot, which may change, and runs toward it.
        /// It stops dead and faces the ball once within 0.1 units. The proc cannot be interrupted.
        /// </summary>
        public IEnumerable _RunToKickOffPosition_Prep_()
        {
            OnExit(() =>
                {
                    playerPlatform.AnimNormal();
                    return true;
                });
            OnInterruptableQuery(() => false);
            yield return initialised;
            while (Loop())
            {
                var v = captain.GetTacticalPosition_KickOff(this);
                var d = RunTowardsAndStopFast(v);
                if (d < 0.1f)
                {
                    vel = Vector3.zero;
                    FaceBall();
                    break;
                }
                // While a celebration for this side's goal is running, there is a 1% chance per
                // frame to insert a celebration, split 50/50 between two animations. The run
                // resumes afterwards.
                if (Referee._.celebrations && Referee._.lastGoalSide == captain.side && Platform.rand() < 0.01f)
                {
                    // The celebration is skipped only when the other side has no players and
                    // Debugging.DAFn() also returns true.
                    if (!captain.other.noPlayers || !Debugging.DAFn())
                    {
                        if (Platform.rand() < 0.5f)
                            yield return _Celebration_SomersaultFlip_();
                        else
                            yield return _Celebration_FistPump_();
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Idle kick-off positioning for players not taking part in the kick. A booking message
        /// during this time spawns _ReceiveBooking_ as a separate proc instead of replacing this
        /// one.
        /// </summary>
        public IEnumerable _RunToKickOffPosition_()
        {
            On(typeof(Messages.GameFlow_ReceiveBooking), m =>
            {
                AddProc(_ReceiveBooking_());
                return true;
            });
            yield return immediate;
            yield return _RunToKickOffPosition_Prep_();
            yield return _WaitForGo_();
        }

        /// <summary>
        /// Kick-off taker. It holds possession, walks to position, waits for GameFlow_StartSetPlay
        /// to set makePass, then passes to receiver. It is paired with _WaitToReceiveKickOff_,
        /// which waits for the ReceivePass sent here.
        /// </summary>
        public IEnumerable _TakeKickOffOnGo_(Player receiver)
        {
            var makePass = false;
            OnExit(() =>
            {
                joyBlock = false;
                Master._.ClearPossessor(this);
                return true;
            });
            On(typeof(Messages.GameFlow_StartSetPlay), m =>
            {
                makePass = true;
                return true;
            });
            // While holding the ball for kick-off, LosePossession gets a handler that takes no
            // action beyond returning true.
            On(typeof(Messages.LosePossession), a =>
            {
                return true;
            });
            joyBlock = true;
            Master._.SetPossessor(this, true, true);

            yield return immediate;
            yield return _RunToKickOffPosition_Prep_();

            // The start message only sets a flag. The loop polls it once per frame, so the run to
            // the ball begins on the next frame.
            while (Loop())
            {
                if (makePass) break;
                yield return null;
            }
            yield return _RunToBall_();
            var passV = (receiver.pos - pos);
            // Pass duration is distance / speed. For example, 10 units take 0.67 s.
            var speed = 15f;
            Referee._.SetLastTouch(this, true, true);
            // The pass targets receiver.pos as it stands at the moment of the kick.
            Ball._.ShootBall(receiver.pos, passV.magnitude / speed, Vector3.zero);

            SendMessage(receiver, new Messages.ReceivePass());

            yield return _PauseWait_(0.5f, false);
        }

        /// <summary>
        /// Kick-off receiver. For a human captain, it takes joystick control of this player and
        /// locks it until exit. After ReceivePass arrives, it swaps itself for
        /// _WaitForPassFrom_(kicker).
        /// </summary>
        public IEnumerable _WaitToReceiveKickOff_(Player kicker)
        {
            OnExit(() =>
            {
                if (captain.isHuman)
                    joyLock = false;
                return true;
            });

            if (captain.isHuman)
            {
                // The existing joystick player is cleared before this one is set, so control moves
                // to the receiver straight away.
                captain.ClearJoyPlayer(true);
                captain.SetJoyPlayer(this, false);
                joyLock = true;
            }

            yield return immediate;
            yield return _RunToKickOffPosition_Prep_();

            yield return _WaitForMessage_(typeof(Messages.ReceivePass));
            ReplaceMyself(_WaitForPassFrom_(kicker));
        }

        /// <summary>
        /// Runs to the goal-kick tactical spot, recomputed each frame. RunTowardsAndStop is called
        /// with false and 5f. The interruptable argument is what OnInterruptableQuery reports, so
        /// the two public wrappers below differ only in that answer.
        /// </summary>
        public IEnumerable _RunToGoalKickPosition_Prep_(bool interruptable = false)
        {
            OnExit(() =>
            {
                playerPlatform.AnimNormal();
                return true;
            });
            OnInterruptableQuery(() => interruptable);
            yield return initialised;
            while (Loop())
            {
                var target = captain.GetTacticalPosition_GoalKick(this);
                var d = RunTowardsAndStop(target, false, 5f);
                if (d < 0.1f)
                {
                    vel = Vector3.zero;
                    FaceBall();
                    break;
                }
                yield return null;
            }
        }

        public IEnumerable _RunToGoalKickPosition_()
        {
            yield return immediate;
            yield return _RunToGoalKickPosition_Prep_(false);
            yield return _WaitForGo_();
        }

        public IEnumerable _RunToGoalKickPositionInterruptable_()
        {
            yield return immediate;
            yield return _RunToGoalKickPosition_Prep_(true);
            yield return _WaitForGo_();
        }

        /// <summary>
        /// Supporting teammates stand on the line from the ball toward their own tactical spot, at
        /// extraRange from the ball. An offset magnitude of 9 gives 9 / 3 + 5 = 8 units. The
        /// thrower's stick input therefore pushes supporters outward.
        /// </summary>
        IEnumerable _SupportThrowIn_()
        {
            yield return initialised;
            yield return _TrackToPosition_(() =>
            {
                var extraRange = (captain.tacticalPositionOffset.magnitude) / 3f + 5f;
                var idealPosition = GetTacticalPosition() - Referee._.setPlayBallPosition;
                return Referee._.setPlayBallPosition + idealPosition.normalized * extraRange;
            });
        }

        IEnumerable _DefendThrowIn_()
        {
            yield return initialised;
            // The same placement as support, but 6 units plus a third of the offset, so defenders
            // stand one unit further out than supporters at the same offset.
            yield return _TrackToPosition_(() =>
            {
                var extraRange = (captain.tacticalPositionOffset.magnitude) / 3f + 6f;
                var idealPosition = GetTacticalPosition() - Referee._.setPlayBallPosition;
                return Referee._.setPlayBallPosition + idealPosition.normalized * extraRange;
            });
        }

        /// <summary>
        /// Lets the player drift to a halt, with speed multiplied by 0.9 each frame, until
        /// Referee._.lastTouch is someone other than this player.
        /// </summary>
        private IEnumerable _WaitForBallTouchedByAnother_()
        {
            yield return initialised;
            while (Loop())
            {
                vel *= 0.9f;
                if (Referee._.lastTouch != this)
                    break;
                yield return null;
            }
        }

        /// <summary>
        /// Stands 3 units behind kickPos, on the side away from the target goal. With the goal
        /// straight ahead along +z, the offset is (0, 0, -3). The player then faces the ball spot.
        /// </summary>
        private IEnumerable _TakeSetPlayKick_Prep_(Vector3 kickPos)
        {
            OnInterruptableQuery(() => false);
            yield return initialised;
            var kickerOffset = (captain.targetGoalPosition - kickPos).normalized * -3f;
            yield return _URunToPosition_(kickPos + kickerOffset);
            FacePosition(kickPos);
        }

        /// <summary>
        /// Takes a free kick, goal kick or penalty. Humans use joystick control. The AI waits 0.5
        /// to 2.5 seconds, runs in, kicks according to kickType, then tells the referee to go.
        /// </summary>
        public IEnumerable _TakeSetPlayKick_(Bridge.SetPlayKicks kickType, Vector3 kickPos)
        {
            OnExit(() =>
            {
                busy = false;
                joyBlock = false;
                return true;
            });
            yield return initialised;
            yield return _TakeSetPlayKick_Prep_(kickPos);
            yield return _WaitForMessage_(typeof(Messages.GameFlow_StartSetPlay));
            Master._.SetPossessor(this, true, true);
            FaceBall();
            busy = true;

            if (captain.isHuman)
                yield return _JoystickControlSetPlayTaker_(kickType);
            else
            {
                yield return _Pause_(Platform.rand() * 2f + 0.5f);
                yield return _RunToBall_();

                Referee._.SetLastTouch(this, true, true);

                var target = Vector3.zero;

                // Only penalty, shootout, free-kick and goal-kick types are handled in the AI
                // branch. Any other type, including Corner, throws. Corners go through
                // _TakeCorner_ instead.
                switch (kickType)
                {
                    case Bridge.SetPlayKicks.PenaltyKick:
                    case Bridge.SetPlayKicks.PenaltyShootoutKick:
                        yield return _AIShoot_();
                        break;
                    case Bridge.SetPlayKicks.FreeKick:
                        ClearKick();
                        break;
                    case Bridge.SetPlayKicks.GoalKick:
                        GoalKick();
                        break;
                    default:
                        throw new System.Exception("Unsupported kick type");
                }

                SendMessage(Referee._, new Messages.Referee_Go());
                Master._.ClearPossessor(this);
                yield return _PauseWait_(0.5f, false); // Wait till ball goes out
            }
            // In a shootout, the taker idles in _DoNothing_ instead of waiting for another touch.
            if (kickType == Bridge.SetPlayKicks.PenaltyShootoutKick)
                yield return _DoNothing_();
            else
                yield return _WaitForBallTouchedByAnother_();
        }

        /// <summary>
        /// Sends a defending player to the behaviour for kickType. busy and joyBlock are set only
        /// for a shootout, and both are cleared on exit. An unlisted kickType ends the proc at once
        /// without reaching _DoNothing_.
        /// </summary>
        public IEnumerable _DefendSetPlayKick_(Bridge.SetPlayKicks kickType, Vector3 kickPos)
        {
            var shootout = kickType == Bridge.SetPlayKicks.PenaltyShootoutKick; // we need to know this at start
            joyBlock = shootout; // In Penalty shoot out, block joystick control.
            busy = shootout; // Stop all AI action
            OnExit(() =>
            {
                joyBlock = false;
                busy = false;
                return true;
            });
            yield return initialised;
            switch (kickType)
            {
                case Bridge.SetPlayKicks.FreeKick:
                    yield return _DefendFreeKick_(kickPos);
                    break;

                case Bridge.SetPlayKicks.PenaltyKick:
                case Bridge.SetPlayKicks.PenaltyShootoutKick:
                    yield return _DefendPenaltyKick_(kickPos, shootout);
                    break;

                case Bridge.SetPlayKicks.GoalKick:
                    yield return _DefendGoalKick_();
                    break;

                case Bridge.SetPlayKicks.Corner:
                    yield return _DefendCorner_();
                    break;

                default:
                    yield break;
            }
            yield return _DoNothing_();
        }

        /// <summary>
        /// Same dispatch for the kicking side's other players, except that joyBlock is always set
        /// here. For goal kicks, support means running _TakeGoalKick_.
        /// </summary>
        public IEnumerable _SupportSetPlayKick_(Bridge.SetPlayKicks kickType, Vector3 kickPos)
        {
            var shootout = kickType == Bridge.SetPlayKicks.PenaltyShootoutKick; // we need to know this at start
            joyBlock = true;
            busy = shootout; // Stop all AI action
            OnExit(() =>
            {
                joyBlock = false;
                busy = false;
                return true;
            });
            yield return initialised;
            switch (kickType)
            {
                case Bridge.SetPlayKicks.FreeKick:
                    yield return _SupportFreeKick_(kickPos);
                    break;

                case Bridge.SetPlayKicks.PenaltyKick:
                case Bridge.SetPlayKicks.PenaltyShootoutKick:
                    yield return _SupportPenaltyKick_(kickPos, shootout);
                    break;

                case Bridge.SetPlayKicks.GoalKick:
                    yield return _TakeGoalKick_();
                    break;

                case Bridge.SetPlayKicks.Corner:
                    yield return _SupportCorner_();
                    break;

                default:
                    yield break;
            }
            yield return _DoNothing_();
        }

        public IEnumerable _DefendFreeKick_(Vector3 kickPos)
        {
            yield return initialised;

            yield return _RunToTPFreeKick_(kickPos);
        }

        public IEnumerable _SupportFreeKick_(Vector3 kickPos)
        {
            yield return initialised;

            yield return _RunToTPFreeKick_(kickPos);
        }

        /// <summary>
        /// Keeps the player at least 9.144 units (ten yards) plus 0.5 from the kick spot, then
        /// adjusts with ModifyPositionOffsideMitigation. The target is recomputed only on frames
        /// where frameCount % 20 equals spot, which staggers the work across players.
        /// </summary>
        public IEnumerable _RunToTPFreeKick_(Vector3 kickPos)
        {
            yield return initialised;

            var exclusionRadius = 9.144f;

            var target = GetPositionOutsideCircle(captain.GetTacticalPosition(this), kickPos, exclusionRadius, 0.5f);
            target = ModifyPositionOffsideMitigation(target);
            yield return _TrackToPosition_(() =>
            {
                if (Frame.frameCount % 20 == spot)
                {
                    target = GetPositionOutsideCircle(captain.GetTacticalPosition(this), kickPos, exclusionRadius, 0.5f);
                    target = ModifyPositionOffsideMitigation(target);
                }
                return target;
            });
        }

        /// <summary>
        /// Outside a shootout, the defender takes the legal penalty position. In a shootout, the
        /// player waits at a random point inside the centre circle facing the kick.
        /// </summary>
        public IEnumerable _DefendPenaltyKick_(Vector3 kickPos, bool shootout)
        {
            yield return initialised;
            if (!shootout)
            {
                yield return _RunToTPPenalty_(kickPos);
            }
            else
            {
                var posInCenter = Platform.RandomPositionInsideCircle(Vector3.zero, Tunables.centerCircleRadius);
                yield return _RunToPosition_(posInCenter);
                FacePosition(kickPos);
            }
        }

        public IEnumerable _SupportPenaltyKick_(Vector3 kickPos, bool shootout)
        {
            yield return initialised;
            if (!shootout)
            {
                yield return _RunToTPPenalty_(kickPos);
            }
            else
            {
                var posInCenter = Platform.RandomPositionInsideCircle(Vector3.zero, Tunables.centerCircleRadius);
                yield return _RunToPosition_(posInCenter);
                FacePosition(kickPos);
            }
        }

        /// <summary>
        /// Tracks a penalty-legal spot derived from the tactical position, refreshed every 20
        /// frames on this player's spot frame. The top end is chosen by kickPos.z &gt; 0.
        /// </summary>
        public IEnumerable _RunToTPPenalty_(Vector3 kickPos)
        {
            yield return initialised;

            var exclusionRadius = 9.144f;
            var margin = 0.5f;

            var target = GetPositionPenaltyRules(captain.GetTacticalPosition(this), kickPos.z > 0, kickPos, exclusionRadius, margin);

            yield return _TrackToPosition_(() =>
            {
                if (Frame.frameCount % 20 == spot)
                {
                    target = GetPositionPenaltyRules(captain.GetTacticalPosition(this), kickPos.z > 0, kickPos, exclusionRadius, margin);
                }
                return target;
            });
        }

        /// <summary>
        /// Pushes a point inside the circle out along the ray from center to radius + margin.
        /// Points already outside are returned unchanged. With center at the origin, radius 9.144,
        /// margin 0.5 and point (3,0,4) at distance 5, the result is (3,0,4) / 5 * 9.644 = (5.79,
        /// 0, 7.72). A point exactly at center normalizes to zero and stays at center.
        /// </summary>
        public Vector3 GetPositionOutsideCircle(Vector3 checkPos, Vector3 center, float radius, float margin = 0.2f)
        {
            var pos = checkPos;

            if (Vector3.Distance(pos, center) < radius)
            {
                // position is within the circle, move it to radius + margin
                pos = center + ((pos - center).normalized * (radius + margin));
            }

            return pos;
        }

        /// <summary>
        /// Moves a point inside the penalty area out across whichever boundary is nearer. That is
        /// either the side line at penaltyAreaHalfWidth, moving x outward, or the front line at
        /// pitchLength - penaltyAreaLength, moving z toward the centre. With a half-width of 20, x
        /// = 18 and the point 5 past the front line, x moves out by 2 + margin.
        /// </summary>
        public Vector3 GetPositionOutsidePenaltyArea(Vector3 checkPos, bool top, float margin = 0.2f)
        {
            var pos = checkPos;

            if (Master.WithinPenaltyArea(pos, top))
            {
                var maxZ = Tunables.pitchLength - Tunables.penaltyAreaLength;
                var distFromLineX = Tunables.penaltyAreaHalfWidth - Mathf.Abs(pos.x);
                var distFromLineZ = Mathf.Abs(pos.z) - maxZ;

                if (distFromLineX < distFromLineZ)
                {
                    pos.x += (distFromLineX + margin) * Mathf.Sign(pos.x);
                }
                else
                {
                    pos.z -= (distFromLineZ + margin) * Mathf.Sign(pos.z);
                }
            }

            return pos;
        }

        /// <summary>
        /// Applies the penalty rules in order. First the point is kept behind the ball in z by
        /// margin, then it is moved out of the penalty area, then out of the exclusion circle. The
        /// circle push can carry it back into the area, which the final block handles.
        /// </summary>
        public Vector3 GetPositionPenaltyRules(Vector3 checkPos, bool top, Vector3 center, float radius, float margin = 0.2f)
        {
            if (top)
            {
                checkPos.z = Mathf.Min(Ball._.pos.z - margin, checkPos.z);
            }
            else
            {
                checkPos.z = Mathf.Max(Ball._.pos.z + margin, checkPos.z);
            }

            var pos = GetPositionOutsidePenaltyArea(checkPos, top, margin);
            pos = GetPositionOutsideCircle(pos, center, radius, margin);


            // Puts the point where the circle of radius + margin meets the line z = clampz, on the
            // side of center given by the original x. With radius + margin = 9.644 and a z gap of
            // 5.5, the x offset is sqrt(93.01 - 30.25) ≈ 7.92.
            if (Master.WithinPenaltyArea(pos, top))
            {
                // clamp Z to just inside penalty area
                var clampz = (Tunables.pitchLength - Tunables.penaltyAreaLength - margin) * (top ? 1 : -1);

                var maxZForPenalty = Mathf.Abs(center.z - clampz);
                var maxXForPenalty = radius + margin;
                var maxXAtClampz = Mathf.Sqrt(maxXForPenalty * maxXForPenalty - maxZForPenalty * maxZForPenalty);

                pos.z = clampz;

                if (checkPos.x <= center.x)
                {
                    pos.x = center.x - maxXAtClampz;
                }
                else
                {
                    pos.x = center.x + maxXAtClampz;
                }
            }

            return pos;
        }

        /// <summary>
        /// Leads a defensive wall at wallDistanceFromKicker from the kick, toward the own goal. A
        /// human captain gets locked control to shuffle it at quarter pace. On Player_GoToBaseState
        /// the wall jumps through _WallJump_.
        /// </summary>
        public IEnumerable _LeadWall_(Vector3 kickPos, List<Player> wallMembers)
        {
            BallDeflectHandler();

            var go = false;
            On(typeof(Messages.Player_GoToBaseState), m =>
            {
                go = true;
                return true;
            });

            OnExit(() =>
            {
                playerPlatform.AnimNormal();
                inWall = false;
                if (captain.isHuman)
                {
                    if (captain.joyPlayer == this)
                    {
                        joyLock = false;
                        captain.ClearJoyPlayer(false);
                    }
                }
                return true;
            });
            yield return initialised;
            inWall = true;

            var pitchDetectionMargin = 0.6f; // meters outside of field at which the wall should jump away

            // run to front of wall
            var wallPos = kickPos + (captain.goalPosition - kickPos).normalized * Tunables.wallDistanceFromKicker;
            yield return _RunToPosition_(wallPos);

            if (captain.isHuman)
            {
                // set human control here
                captain.ClearJoyPlayer(true);
                captain.SetJoyPlayer(this, false);
                joyLock = true; // we took control, lets lock
            }

            while (Loop())
            {
                if (captain.isHuman)
                {
                    InputMoveWall();

                    // stop wall movement when shooting or going outside
                    var shootDetection = false;
                    // Movement is zeroed if the leader moves toward the ball while any member is
                    // within 9.144 units of it, or toward the goal while any member is within 2
                    // units of it. The loop stops at the first member that meets either test.
                    for (int i = 0; i < wallMembers.Count && !shootDetection; i++)
                    {
                        var p = wallMembers[i];

                        shootDetection = (Vector3.Dot(vel, (Ball._.pos - pos).normalized) > 0) &&
                                          Vector3.Distance(p.pos, Ball._.pos) <= 9.144f;
                                        shootDetection = shootDetection || (Vector3.Dot(vel, (captain.goalPosition - pos).normalized) > 0) &&
                                                         Vector3.Distance(p.pos, captain.goalPosition) <= 2f;
                    }

                    // The leader's own edge check uses pitchDetectionMargin. The last listed
                    // member, taken as the back of the wall, is also tested with the leader's
                    // velocity, since the members move with the leader.
                    shootDetection = shootDetection || IsGoingOutsidePitch(pitchDetectionMargin);

                    if (wallMembers.Count > 1)
                    {
                        var backPlayer = wallMembers[wallMembers.Count - 1];
                        shootDetection = shootDetection || backPlayer.IsGoingOutsidePitch(vel, pitchDetectionMargin);

                    }

                    if (shootDetection)
                    {
                        vel = Vector3.zero;
                    }

                    // The go flag is only checked inside the human branch.
                    if (go)
                        break;
                }

                // Every frame, the wall faces along the line from the own goal toward the kick
                // spot, flattened on y.
                facing = (kickPos.ZeroY() - captain.goalPosition).normalized;
                yield return null;
            }

            yield return _WallJump_();
        }

        /// <summary>
        /// Waits a random 0 to 0.3 seconds so members do not jump in unison. It then plays one of
        /// four animation cases, where AnimKick fills two of the four, and holds for half a second.
        /// </summary>
        public IEnumerable _WallJump_()
        {
            yield return initialised;
            yield return _Pause_(Platform.rand() * 0.3f);
            switch (Platform.randInt(4))
            {
                case 0:
                    playerPlatform.AnimHeader();
                    break;
                case 1:
                    playerPlatform.AnimKick();
                    break;
                case 2:
                    playerPlatform.AnimWaitAirBall();
                    break;
                case 3:
                    playerPlatform.AnimKick();
                    break;
            }
            yield return _Pause_(0.5f);
        }

        /// <summary>
        /// A non-leading wall member keeps re-running to the leader's position plus its offset,
        /// facing the set-play ball. The go flag is only seen between runs, so the jump waits for
        /// the current run to end.
        /// </summary>
        public IEnumerable _JoinWall_(Player wallLeader, Vector3 offset)
        {
            BallDeflectHandler();

            var go = false;
            On(typeof(Messages.Player_GoToBaseState), m =>
            {
                go = true;
                return true;
            });

            OnExit(() =>
            {
                inWall = false;
                return true;
            });
            yield return initialised;
            inWall = true;
            while (Loop())
            {
                if (go)
                    break;
                yield return _RunToPosition_(wallLeader.pos + offset, (Referee._.setPlayBallPosition - pos).ZeroY().normalized);
            }
            yield return _WallJump_();
        }

        /// <summary>
        /// Wall shuffling uses the normal stick run at a quarter of the player's pace.
        /// </summary>
        void InputMoveWall()
        {
            InputMoveRun(pace * 0.25f);
        }

        /// <summary>
        /// A message handler that takes no action beyond returning true.
        /// </summary>
        private static bool ConsumeMessage(ProcMessage m)
        {
            return true;
        }


        /// <summary>
        /// Thread hosting one player's AI decision loop. The constructor queues the loop proc
        /// immediately.
        /// </summary>
        class ChooseAction : ProcThread
        {
            private Player player;

            public ChooseAction(Player player)
            {
                this.player = player;
                AddProc(_ChooseAction_());
            }

            IEnumerable _ChooseAction_()
            {
                // Marks this player as the owner of the action solver. The exit handler only
                // resets the owner and the captain's last decision if ownership has not since
                // passed to another player.
                currentActionSolverOwner = player;
                OnExit(() =>
                {
                    if (currentActionSolverOwner == player)
                    {
                        currentActionSolverOwner = null;
                        player.captain.lastAIDecision.decision = Action.None;
                    }
                    return true;
                });
                yield return initialised;

                yield return _ChooseAction_Normal_();
            }

            /// <summary>
            /// Each pass through the loop tries the options in a fixed priority order and takes the
            /// first that succeeds. After a decision it yields one frame and starts over. Once
            /// shooting is chosen, shoot stays true, so every later iteration shoots again.
            /// </summary>
            IEnumerable _ChooseAction_Normal_()
            {
                yield return initialised;
                var shoot = false;
                while (Loop())
                {
                    var target = player.captain.targetGoalPosition;
                    AIActionLogic.currentPlayerDebug = player; //////// for visual debug

                    if (shoot || player.ShouldIShoot())
                    {
                        player.ShootDecision();
                        shoot = true;
                        yield return null;
                        continue;
                    }
                    

                    // Three pass searches are interleaved with the dribble searches, each gated by
                    // a 30% roll. They use speed factors 1.2, 0.8 and 0.6 with angles 25, 15 and
                    // 10. The first two use the 0–16 range and the last 0–32. A result is found
                    // when passSearchState.found is 0 or more.
                    if (Platform.rand() < 0.3f)
                    {
                        yield return AIActionLogic._PassSearch_(player,
                            1.2f, // speed up to 20 % faster than target
                            25f, //  pass within small angle
                           0, 16); // pass further

                        if (AIActionLogic.passSearchState.found >= 0)
                        {
                            player.PassDecision();
                            yield return null;
                            continue;
                        }
                    }

                    if (Platform.rand() < 0.3f)
                    {
                        yield return AIActionLogic._PassSearch_(player,
                      0.8f,
                      15f, //  pass within small angle
                     0, 16); // pass further

                        if (AIActionLogic.passSearchState.found >= 0)
                        {
                            player.PassDecision();
                            yield return null;
                            continue;
                        }
                    }

                    // Dribble candidates are searched at full pace over 0–16, then 17–32, then at
                    // three-quarter pace over 0–32. A hit in dribbleSearchState picks a dribble at
                    // the pace searched.
                    yield return AIActionLogic._InterceptTimeSearch_(player, player.pace, -0.3f, 0, 16);
                        if (AIActionLogic.dribbleSearchState.found >= 0)
                        {
                            player.DribbleDecision(player.pace);
                            yield return null;
                            continue;
                        }


                    if (Platform.rand() < 0.3f)
                    {
                        yield return AIActionLogic._PassSearch_(player,
                      0.6f,
                      10f, //  pass within small angle
                     0, 32); // pass further

                        if (AIActionLogic.passSearchState.found >= 0)
                        {
                            player.PassDecision();
                            yield return null;
                            continue;
                        }
                    }

                    yield return AIActionLogic._InterceptTimeSearch_(player, player.pace, -0.3f, 17, 32);
                    if (AIActionLogic.dribbleSearchState.found >= 0)
                    {
                        player.DribbleDecision(player.pace);
                        yield return null;
                        continue;
                    }

                    yield return AIActionLogic._InterceptTimeSearch_(player, player.pace * 0.75f, -0.3f, 0, 32);
                    if (AIActionLogic.dribbleSearchState.found >= 0)
                    {
                        player.DribbleDecision(player.pace * 0.75f);
                        yield return null;
                        continue;
                    }

                    // Strafing is only tried when the opposition's best intercept time is over
                    // 0.3. The ball must also be in the half this team plays toward, where ball z
                    // > 0 matches playUpwards, and a 10% roll must pass. The half-pace search then
                    // chooses a strafe.
                    if (player.captain.other.bestInterceptTime > 0.3f)
                    {
                        if ((Ball._.pos.z > 0) == player.captain.playUpwards)
                        {
                            if (Platform.rand() < 0.1f)
                            {
                                yield return AIActionLogic._InterceptTimeSearch_(player, player.pace * 0.5f, -0.3f, 0, 32);
                                if (AIActionLogic.dribbleSearchState.found >= 0)
                                {
                                    player.StrafeDecision(player.pace * 0.5f);
                                    yield return null;
                                    continue;
                                }
                            }
                        }
                    }

                    // When nothing else succeeds, the player either shoots, which sets the sticky
                    // shoot flag, or clears the ball.
                    if (player.ShouldIShootInsteadOfClear())
                    {
                        player.ShootDecision();
                        shoot = true;
                        yield return null;
                    }
                    else
                    {
                        player.ClearDecision();
                        yield return null;
                    }
                }
          }
        }

        public partial class OneShotAnim_Thread : ProcThread
        {
            /// <summary>
            /// State for the one-shot animation thread, such as the os_throwIn thread that
            /// _TakeThrowIn_ starts.
            /// </summary>
            private Player player;
            private bool catchBall;
            private int cpIndex;
            public bool constrainBallToPenaltyArea;
            private bool ballHeld;
        }

    }





}
