/*
 * Simulates one footballer for each fixed step and holds the movement, kick and intercept routines
 * that its behaviour procs call. StepUpdate runs in this order: animation timing, ball distance
 * and contact tests, the turning average, a staggered intercept calculation, the procs via
 * ProcExec, the pitch clamp, and finally position integration. The running helpers write vel and
 * facing, and their setters round the values and keep the direction angle current for the turning
 * average. Celebrations are IEnumerable procs started with AddProc or yielded from other procs.
 * The decision methods record the choice made into the captain's shared lastAIDecision.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UINT32=System.UInt32;

namespace Game
{
    public partial class Player : Entity
    {
        public bool constrainToPitch = true;
        /// <summary>
        /// Read once when the player is built. It is the default speed for running and for
        /// intercepts, and it is also the speed used when a caller passes zero.
        /// </summary>
        public float pace = Tunables.instance.player.speedFactor;
        public bool inPlay = true;
        /// <summary>
        /// Wrapped direction change per step, after the ×180 scaling, that maps to a full sample of
        /// 1. For example, a scaled change of 7.5 gives a sample of 0.5.
        /// </summary>
        const float angularVelocitySlowdownFactor = 15;
        /// <summary>
        /// Cloned so that each player averages its own turning history instead of sharing the
        /// window held by the tunable.
        /// </summary>
        public MovingAverage_fixed angularVelocityAverage = Tunables.instance.player.angularVelocityAverage.Clone ();



        /// <summary>
        /// Holds three candidate intercept times written by Ball.SolveIntercept.
        /// InterceptCalculation takes the first non-negative one, checked in index order.
        /// </summary>
        float[] interceptResult = new float[3];
        public PlayerAttributes playerAttributes = new PlayerAttributes ();

        bool toggle = true;

        public Player instance;

        public int cautions;
        public float foulPoints;

        public bool joyLock;
        public bool joyBlock;

        public Vector3 joystickerInterceptPosition;
        public float joystickerInterceptDot;

        float aiSpeed;

        public bool busy;

        /// <summary>
        /// The platform, captain and spot must be set before Start runs, because Start reads spot,
        /// captain.targetGoalPosition and playerPlatform.GetStartingProc.
        /// </summary>
        public Player( PlayerPlatform c, Captain cap, PlayerData playerData )
        {
            this.instance = this;
            this.playerPlatform = c;
            this.captain = cap;
            this.spot = this.playerPlatform.spot;
            this.data = playerData;
            this.Start ();
        }

        /// <summary>
        /// The OnExit handler puts the normal animation back whichever way the proc ends. The proc
        /// waits 0.1 before the flip and holds it for 0.5.
        /// </summary>
        IEnumerable _Celebration_SomersaultFlip_()
        {
            this.OnExit (() => {
                this.playerPlatform.AnimNormal ( );
                return true;
            });

            yield return ProcThread.initialised;

            yield return this._Pause_ (0.1f);

            this.playerPlatform.AnimCelebration_SomersaultFlip ( );

            yield return this._Pause_ ( 0.5f );
        }
        /// <summary>
        /// Same shape as the somersault: a 0.1 lead-in, the fist pump, then a 0.7 hold, with normal
        /// animation restored on exit.
        /// </summary>
        IEnumerable _Celebration_FistPump_()
        {
            this.OnExit (() => {
                this.playerPlatform.AnimNormal ( );
                return true;
            });

            yield return ProcThread.initialised;

            yield return this._Pause_ (0.1f);

            this.playerPlatform.AnimCelebration_FistPump ( );

            yield return this._Pause_ ( 0.7f );
        }
        IEnumerable _OwnGoalCelebration_()
        {
            // Answering false to the interruptable query is what sets this celebration apart from
            // the others.
            this.OnInterruptableQuery (() => {
                return false;
            });

            this.OnExit (() => {
                this.playerPlatform.AnimNormal ( );
                return true;
            });

            yield return ProcThread.initialised;

            yield return this._Pause_ (0.1f);

            this.vel = Vector3.zero;

            this.playerPlatform.AnimThriller_part_4 ( );

            // Holds the animation for a pause of 10, in the same units as the 0.1 lead-in.
            yield return this._Pause_ ( 10 );
        } 
        IEnumerable _Celebration_GoalLoss_()
        {
            this.OnExit (() => {
                this.playerPlatform.AnimNormal ( );
                return true;
            });

            yield return ProcThread.initialised;

            yield return this._Stop_ ( 0.5f );

            this.vel = Vector3.zero;

            while( this.Loop () )
            {
                // Each step has a 2% chance of starting the walk. Once it starts, the inner loop
                // yields until Loop() ends, so the walk happens at most once.
                if ( Platform.rand () < 0.02f )
                {
                    this.playerPlatform.AnimCelebration_WalkOfShame ( );
                    // For rand in 0..1, rvar lies between 0.8 and 1.2. It scales both the walk
                    // speed (2 × rvar) and the animation speed, so the stride matches the
                    // movement.
                    float rvar = Platform.rand () * 0.4f + 0.8f;
                    // Heading is -Z times the sign of pos.z, so a player at z = 30 walks toward
                    // -Z, with up to ±10° of random yaw.
                    this.facing = Quaternion.AngleAxis ( Platform.rand () * 20f - 10, Vector3x.Y ) *
                        (-Vector3x.Z * Mathf.Sign ( this.pos.z ));
                    this.vel = this.facing * 2.0f * rvar;
                    this.playerPlatform.currentAnimSpeed = rvar;

                    while ( this.Loop () )
                    {
                        yield return null;
                    }
                }

                yield return null;
            }

        }
        IEnumerable _GoalCelebration_()
        {
            // SlideTackled messages are answered with true while this proc runs.
            this.On ( typeof(Messages.SlideTackled), (ProcMessage m) => {
                return true;
            } );
            yield return ProcThread.initialised;

            while( this.Loop () )
            {
                Vector3 target = Referee.instance.lastDeliberateTouch.pos + Platform.Random ( -5f, 5f, 0, 0, -3f, 3f );
                float speed = this.pace;
                float dist = Vector3.Distance ( target, this.pos );
                // Distance to the jittered target decides speed: 2 within 10, 4 within 15. Beyond
                // that the player stops with _Stop_(0) and then runs at pace.
                if ( dist < 10 ) {
                    speed = 2;
                } else if ( dist < 15 ) {
                    speed = 4;
                } else {
                    yield return this._Stop_ ( 0 );

                }
                // Strafe speed is 3, with strafe hysteresis 3/4. The return value is the
                // horizontal distance left.
                float r = this.RunTowardsAndStop ( target, false, speed, 3, 3, 4 );

                if ( r < 0.2f ) {
                    this.facing = -Vector3x.Z;
                }

                // 98% of iterations play a random celebration before the next step.
                if ( Platform.rand () > 0.02f ) {
                    yield return this._RandomCelebration_ ();
                }

                yield return null;
            }
        }

        IEnumerable _RandomCelebration_()
        {
            yield return ProcThread.initialised;

            // Faces the direction of travel when moving faster than 1, otherwise faces -Z. The
            // celebration is then chosen 50/50.
            if (this.vel.magnitude > 1) {
                this.facing = this.vel.normalized;
            } else {
                this.facing = -Vector3x.Z;
            }

            if ( Platform.rand () < 0.5f ) {
                yield return this._Celebration_FistPump_ ();
            } else {
                yield return this._Celebration_SomersaultFlip_ ();
            }
        }

        IEnumerable _GoalScorerCelebration_()
        {
            this.On ( typeof(Messages.SlideTackled), (ProcMessage m) => {
                return true;
            } );
            yield return ProcThread.initialised;

            // Caps the incoming speed at half pace so that the scorer does not keep sprinting out
            // of the goal.
            this.vel = Vector3.ClampMagnitude ( this.vel, this.pace / 2 );
            Vector3 target =this.captain.targetGoalPosition;
            // The target is the attacked goal with z pulled to 90%, then after the first
            // celebration a 20% chance sends the scorer to a touchline at 95% of pitchWidth, left
            // or right at random.
            target.z *= 0.9f;
            yield return this._RandomCelebration_ ();

            if ( Platform.rand () < 0.2f ) {
                target.x = Mathf.Sign ( Platform.rand () - 0.5f ) * Tunables.pitchWidth * 0.95f;
                yield return this._RunToPosition_ ( target );
            }

            // Never ends on its own, so the proc only stops when something outside it ends the
            // proc.
            while ( true ) {
                yield return this._RandomCelebration_ ();

                // Quarter-pace approach. The player faces -Z whenever its speed falls below 3.
                this.RunTowardsAndStop ( target, false, this.pace / 4, 3, 3, 4 );

                if ( Platform.rand () > 0.02f ) {
                    yield return this._RandomCelebration_ ();
                }

                if ( this.vel.magnitude < 3 ) {
                    this.facing = -Vector3x.Z;
                }

                yield return null;
            }
        }

        IEnumerable _Celebration_Cautioned_()
        {
            this.OnExit (() => {
                this.playerPlatform.AnimNormal ( );
                return true;
            });

            yield return ProcThread.initialised;

            // Stops over 0.5, faces -Z, and holds still for 2.0 before the exit handler restores
            // normal animation.
            yield return this._Stop_ ( 0.5f );

            this.facing = -Vector3x.Z;
            this.vel = Vector3.zero;

            yield return this._Pause_ ( 2.0f );
        }

        /// <summary>
        /// Recomputed every unpaused step in StepUpdate from ballDistance and ball height.
        /// </summary>
        public bool touchingBall
        {
            get;
            set;
        }

        #region Mechanics

        public override string ToString ()
        {
            return "Player " + this.captain.side + " " + this.spot;
        }

        Vector3 positionNow;
        public Vector3 lastStepPos;

        /// <summary>
        /// Every write goes through Round(1000), so readers always see the rounded value, including
        /// after += in StepUpdate and the clamps.
        /// </summary>
        public override Vector3 pos 
        {
            get { 
                return positionNow;
            }
            set {
                positionNow = value.Round (1000);
            }
        }

        public override Vector3 posND
        {
            get {
                return this.playerPlatform.posND;
            }
        }

        Vector3 velocityNow;
        /// <summary>
        /// Besides rounding, the setter refreshes direction_UnitAngle. Any velocity write therefore
        /// feeds the turning measurement in AngularVelocityUpdate.
        /// </summary>
        public override Vector3 vel {
            get {
                return velocityNow;
            }
            set {
                velocityNow = value;
                velocityNow.RoundInPlace ( 1000 );
                this.direction_UnitAngle = velocityNow.UnitAngle ( );
            }
        }

        public override Entity.NetMask netMask {
            get {
                return Entity.NetMask.pos | Entity.NetMask.facing | Entity.NetMask.posFromVel;
            }
        }

        Vector3 facingNow;
        /// <summary>
        /// The setter rounds the vector and pushes it to the platform cast as UPlayer. A
        /// playerPlatform that is not a UPlayer makes every facing write throw
        /// InvalidCastException.
        /// </summary>
        public override Vector3 facing 
        {
            get
            {
                return facingNow;
            }
            set
            {
                facingNow = value;
                facingNow.RoundInPlace ( 1000 );
                ((UPlayer)this.playerPlatform).facing = facingNow;
            }
        }

        /// <summary>
        /// A negative time means no intercept. The result is 0 when both are negative, 1 when only
        /// a is negative, and -1 when only b is negative. Otherwise it is Mathf.Sign(b - a -
        /// margin), which is 1 for zero. For example, a = 2, b = 2.3, margin 0.5 gives -1, and a =
        /// 2, b = 3 gives 1.
        /// </summary>
        public static int CompareInterceptTimes( float a, float b, float margin )
        {
            if ( a < 0 ) {
                if ( b >= 0 ) {
                    return 1;
                } else {
                    return 0;
                }
            } else {
                if ( b >= 0 ) {
                    return (int)Mathf.Sign ( b - a - margin );
                } else {
                    return -1;
                }
            }
        }

        #endregion
        #region Structural

        public Player GetNext ()
        {
            // Iteration order is owned by the captain. GetFirst passes null to get the first
            // player.
            return this.captain.GetNextPlayer ( this );
        }

        public Player GetFirst ()
        {
            return this.captain.GetNextPlayer ( null );
        }

        public bool isKeeper
        {
            get {
                // Spot 0 is the keeper. Start uses the same test to pick _KeeperBase_.
                return this.spot == 0;
            }
        }

        public object gamePlayer
        {
            get;
            private set;
        }


        public PlayerData data
        {
            get;
            private set;

        }

        public void SetCaptain( Captain capt )
        {
            this.captain = capt;
        }

        #endregion
        #region Loop

        void Start ()
        {
            // Discipline counters are cleared here, not in the constructor.
            cautions = 0;

            foulPoints = 0;

            // Players start beyond one touchline, 2 apart by spot. Spot 3, for example, sits at
            // pitchWidth + 34.
            Vector3 startPos = new Vector3 ( Tunables.pitchWidth + 40 - this.spot * 2, 0, 0 );

            // Only the z of the attacked goal is kept, so the offset of 1.5 to 2.5 pushes the
            // start toward the other half. When targetGoalPosition.z is zero, normalized gives
            // zero and no offset is applied.
            Vector3 b = Vector3.Scale ( this.captain.targetGoalPosition, Vector3x.Z );
            this.pos = startPos - b.normalized * (2f + Platform.randPlusMinus ( 0.5f ));

            // A starting proc from the platform takes precedence. Otherwise the base proc is
            // chosen by spot.
            System.Collections.IEnumerable a = this.playerPlatform.GetStartingProc ( this );
            if ( a != null )
            {
                this.AddProc ( a );
            } else {
                if ( this.spot == 0 )
                {
                    this.AddProc ( this._KeeperBase_ () );
                } else {
                    this.AddProc ( this._Base_ () );
                }
            }
        }

        public void AnimUpdate ()
        {
            // During replay the recorder's speed is left alone. A held animation forces speed 0 in
            // every case.
            if ( !UGameRecorder.instance.replaying ) {
                if ( Pause.pause ) {
                    this.playerPlatform.currentAnimSpeed = 0;
                } else {
                    this.playerPlatform.currentAnimSpeed = Frame.currentPlaySpeed;
                }
            }

            if( this.playerPlatform.isAnimHeld )
            {
                this.playerPlatform.currentAnimSpeed = 0;
            }

            if ( !Pause.pause || UGameRecorder.instance.replaying )
            {
                if ( !this.playerPlatform.isAnimHeld )
                {
                    // Time advances by the raw fixedDeltaTime, not scaled by currentAnimSpeed. It
                    // is frozen while paused unless a replay is running.
                    this.playerPlatform.currentAnimTime += Platform.fixedDeltaTime;
                }
            }
        }

        float lastBallDeflection = 0;
        /// <summary>
        /// Velocity from the previous step. A sample is only taken when both this and the current
        /// speed exceed 0.1.
        /// </summary>
        Vector3 vel_;

        void AngularVelocityUpdate ()
        {
            if ( this.vel.magnitude > 0.1f && vel_.magnitude > 0.1f )
            {
                // The sample is the wrapped direction change ×180/15, clamped to 0..1. A change of
                // 0.05 gives 9/15 = 0.6. The InputMoveRun* methods turn the average into a speed
                // factor 1 - |avg|, so an average of 0.6 leaves 40% speed.
                angularVelocityAverage.Next ( Mathf.Clamp01 ( Mathf.Abs ( MathsX.UnitAngleReset ( direction_UnitAngle - direction_UnitAngle_ ) * 180f ) / angularVelocitySlowdownFactor ) );
            } else {
                angularVelocityAverage.Next ( 0 );
            }
            direction_UnitAngle_ = direction_UnitAngle;
            vel_ = this.vel;
        }

        /// <summary>
        /// Clamps x to ±(pitchWidth + marginX) and z to ±(pitchLength + marginZ). It returns true
        /// if any axis was moved, and the write back re-rounds pos.
        /// </summary>
        public bool ConstrainToPitch ( float marginX, float marginZ )
        {
            bool constrained = false;

            Vector3 p = this.pos;

            if (p.x < - Tunables.pitchWidth - marginX ) {
                p.x = - Tunables.pitchWidth - marginX;
                constrained = true;
            }

            if (p.x > Tunables.pitchWidth + marginX ) {
                p.x = Tunables.pitchWidth + marginX;
                constrained = true;
            }

            if (p.z < - Tunables.pitchLength - marginZ ) {
                p.z = - Tunables.pitchLength - marginZ;
                constrained = true;
            }

            if (p.z > Tunables.pitchLength + marginZ ) {
                p.z = Tunables.pitchLength + marginZ;
                constrained = true;
            }

            this.pos = p;

            return constrained;
        }

        /// <summary>
        /// x is limited to the penalty box width plus margin. The sign of z picks which box limits
        /// depth, and z = 0 falls to the negative box.
        /// </summary>
        public void ConstrainToPenaltyArea ( float margin )
        {
            Vector3 p = this.pos;

            if ( p.x < - Tunables.penaltyAreaHalfWidth - margin )
            {
                p.x = - Tunables.penaltyAreaHalfWidth - margin;
            }


            if ( p.x > + Tunables.penaltyAreaHalfWidth + margin )
            {
                p.x = + Tunables.penaltyAreaHalfWidth + margin;
            }

            if ( p.z > 0 )
            {
                if ( p.z < + Tunables.pitchLength - Tunables.penaltyAreaLength - margin )
                {
                    p.z = + Tunables.pitchLength - Tunables.penaltyAreaLength - margin;
                }


                if ( p.z > Tunables.pitchLength + margin )
                {
                    p.z = Tunables.pitchLength + margin;
                }
            } else {
                if ( p.z > - Tunables.pitchLength + Tunables.penaltyAreaLength + margin )
                {
                    p.z = - Tunables.pitchLength + Tunables.penaltyAreaLength + margin;
                }


                if ( p.z < - Tunables.pitchLength - margin )
                {
                    p.z = - Tunables.pitchLength - margin;
                }
            }

            this.pos = p;
        }

        public void StepUpdate ()
        {
            // Animation timing runs before the pause check, so paused players still get their
            // animation speed zeroed.
            this.AnimUpdate ();

            if ( Pause.pause ) {
                this.playerPlatform.currentAnimSpeed = 0;
                return;
            }

            // Recorded before procs and integration move the player, giving the position at the
            // start of the step.
            this.lastStepPos = this.pos;

            this.ballDistance = Vector3x.DistanceZeroY ( Ball.instance.pos, this.pos );

            this.touchingBall = this.ballDistance < Tunables.farTouch && Ball.instance.pos.y < Tunables.farTouchY;

            // Ball hit Player?

            bool b = this.ballDistance < 2 && Ball.instance.pos.y < 3;

            // BallHitYou is sent only on the rising edge. A ball that stays within 2 horizontally
            // and below 3 high triggers one message until it leaves that zone.
            if ( this.lastBallHit != b ) {
                if ( b ) {
                    this.SendMessage ( this, Messages.BallHitYou.instance, false );
                }
            }

            this.lastBallHit = b;

            this.AngularVelocityUpdate ();
            // Update Intercept state

            if ( ( Frame.frameCount % Tunables.MaxTeamSize ) == this.spot )
            {
                // Staggered by spot, so each player recalculates once every MaxTeamSize frames. If
                // MaxTeamSize were 11, spot 3 would run on frames 3, 14, 25. A spot at or above
                // MaxTeamSize never matches.
                this.InterceptCalculation ();
            }

            this.ProcExec ();

            if ( this.constrainToPitch ) {
                // The clamp runs after the procs have set vel but before integration, so this
                // step's movement can still carry the player up to one step past the margin.
                this.ConstrainToPitch ( 2, 3 );
            }

            // While a calibrated one-shot animation plays, vel is not integrated here.
            if ( !this.playerPlatform.isAnimOneShot || !this.playerPlatform.isAnimCalibrated ) {
                this.pos += this.vel * Platform.fixedDeltaTime;
            }

        }

        #endregion
        #region Routines

        /// <summary>
        /// Returns the cosine, from -1 to 1, between the movement direction and the line from the
        /// ball to a point dist ahead along facing at height targy. The ball position is taken from
        /// Ball.instance.
        /// </summary>
        float MagnetQuery( Ball ball, float dist, float targy, float playerSpeedFactor )
        {
            Vector3 velNormalized = this.vel.normalized;

            Vector3 futurePos = this.facing * dist + this.pos;
            futurePos.y = targy;
            Vector3 pushTowards = futurePos - Ball.instance.pos;
            return Vector3.Dot ( velNormalized, pushTowards.normalized );
        }

        #region Running

        /// <summary>
        /// Written by the vel setter. The trailing-underscore copy is the previous step's value,
        /// updated in AngularVelocityUpdate.
        /// </summary>
        public float direction_UnitAngle = 0;
        float direction_UnitAngle_ = 0;

        public float RunTowards ( Vector3 target )
        {
            return this.RunTowards ( target, pace );
        }

        void FaceBall ()
        {
            FacePosition ( Ball.instance.pos );
        }

        void FacePosition ( Vector3 target )
        {
            // Horizontal only. Within 0.01 the facing is left as it is, to avoid a zero-length
            // facing.
            float mag = (target - pos).ZeroY ().magnitude;
            if ( mag > 0.01f )
            {
                facing = (target - pos).ZeroY () / mag;
            }
        }

        public float currentMaxSpeed = 0;

        /// <summary>
        /// Speed is capped at speedFactor and applied at full strength, with no turning slowdown or
        /// input curve. Within 0.1 of the target the player stops. The return value is the
        /// horizontal distance measured before moving.
        /// </summary>
        float RunTowardsImmediate( Vector3 target, float speed, Vector3 faceTo )
        {
            currentMaxSpeed = Tunables.instance.player.speedFactor;

            if ( speed > currentMaxSpeed ) {
                speed = currentMaxSpeed;
            }

            Vector3 delta = (target - pos).ZeroY ();

            Vector3 faceDelta = (faceTo - pos).ZeroY ();

            float d = delta.magnitude;

            if ( d < 0.1f ) {
                this.vel = Vector3.zero;
            } else
            if ( d > 0.01f )
            {
                this.InputMoveRunAIImmediate ( speed, delta / d );

                facing = faceDelta.ZeroY ().normalized;
            }
            return d;
        }

        /// <summary>
        /// No speed cap. InputMoveRunAI applies the input curve and turning slowdown. Within 0.01
        /// of the target vel is left unchanged rather than zeroed.
        /// </summary>
        float RunTowards ( Vector3 target, float speed, Vector3 faceTo )
        {
            Vector3 delta = (target - pos).ZeroY ();

            Vector3 faceDelta = (faceTo - pos).ZeroY ();

            float d = delta.magnitude;

            if ( d > 0.01f )
            {
                this.InputMoveRunAI ( speed, delta / d );

                facing = faceDelta.normalized;
            }
            return d;
        }


        /// <summary>
        /// The speed is capped, then held constant apart from the turning slowdown.
        /// InputMoveRunAISimple faces the movement direction first, and that is replaced by the
        /// faceTo direction when faceTo is more than 0.01 away.
        /// </summary>
        float RunTowardsSimple ( Vector3 target, float speed, Vector3 faceTo )
        {
            currentMaxSpeed = Tunables.instance.player.speedFactor;

            if ( speed > currentMaxSpeed ) {
                speed = currentMaxSpeed;
            }

            Vector3 delta = (target - pos).ZeroY ();

            Vector3 faceDelta = (faceTo - pos).ZeroY ();

            float d = delta.magnitude;

            if ( d > 0.01f )
            {
                this.InputMoveRunAISimple ( speed, delta / d );

                if ( faceDelta.magnitude > 0.01f ) {
                    facing = faceDelta.ZeroY ().normalized;
                }
            }
            return d;
        }



        float RunTowards ( Vector3 target, float speed )
        {
            return RunTowards ( target, speed, target );
        }

        /// <summary>
        /// Gives strafing hysteresis: strafing starts closer than 3 and only ends beyond 4. A
        /// player at 3.5 keeps strafing if it already was, but keeps running if it arrived from
        /// farther out.
        /// </summary>
        bool hysteresis_strafe = false;

        public float RunTowardsAndStop ( Vector3 target, bool guard, float strafeSpeed )
        {
            float d = (target - pos).magnitude;
            int l = hysteresis_strafe ? 4 : 3;

            // guard forces the strafe branch at any distance. d here is the full 3D distance, so a
            // height difference in target counts.
            if ( d < l || guard ) {

                if ( guard ) {
                    ((UPlayer)this.playerPlatform).AnimKeeperGuard ( );
                } else {
                    ((UPlayer)this.playerPlatform).AnimStrafe ( );
                }
                hysteresis_strafe = true;

                // Stops dead within 0.1, and returns that 3D distance. Otherwise it strafes facing
                // the ball at strafeSpeed and returns the horizontal distance.
                if ( d < 0.1f ) {
                    this.vel = Vector3.zero;
                } else {
                    d = RunTowardsSimple ( target, strafeSpeed, Ball.instance.pos );
                }
            } else {
                ((UPlayer)this.playerPlatform).AnimNormal ( );
                hysteresis_strafe = false;
                d = RunTowardsSimple ( target, this.pace, target );
            }


            return d;
        }

        /// <summary>
        /// Here guard only chooses the animation and does not force strafing. There is no stop-dead
        /// band; RunTowardsSimple leaves vel unchanged within 0.01.
        /// </summary>
        public float RunTowardsAndStop ( Vector3 target, bool guard, float speed, float strafeSpeed, float strafeDistMinus = 3, float strafeDistPlus = 4 )
        {
            float d;
            float l = hysteresis_strafe ? strafeDistPlus : strafeDistMinus;
            if ( (target - pos).magnitude < l ) {

                if ( guard ) {
                    ((UPlayer)this.playerPlatform).AnimKeeperGuard ( );
                } else {
                    ((UPlayer)this.playerPlatform).AnimStrafe ( );
                }
                hysteresis_strafe = true;

                d = RunTowardsSimple ( target, strafeSpeed, Ball.instance.pos );

            } else {
                ((UPlayer)this.playerPlatform).AnimNormal ( );

                hysteresis_strafe = false;

                d = RunTowardsSimple ( target, speed, target );
            }


            return d;
        }

        public float RunTowardsAndStopFast ( Vector3 target )
        {
            float d;
            int l = hysteresis_strafe ? 4 : 3;
            if ( (target - pos).magnitude < l ) {

                ((UPlayer)this.playerPlatform).AnimStrafe ( );

                hysteresis_strafe = true;

                // Asks for speed 20, but RunTowardsSimple caps it at speedFactor.
                d = RunTowardsSimple ( target, 20, Ball.instance.pos );

            } else {
                ((UPlayer)this.playerPlatform).AnimNormal ( );

                hysteresis_strafe = false;

                d = RunTowardsSimple ( target, 20, target );
            }


            return d;
        }



        public void KeeperChaseDownBall ( float speed = 0, bool direct = false ) {

            // With probability 1 - keeperChaseDownBallInterceptUpdateProbability the call returns
            // at once, so the previous step's vel carries on.
            if ( Platform.rand () > playerAttributes.keeperChaseDownBallInterceptUpdateProbability ) {
                return;
            }
            if ( speed == 0 ) {
                speed = this.pace;
            }

            if ( !Master.WithinPitchBounds ( Ball.instance.pos, 0 ) ) {
                this.vel = Vector3.zero;
                return;
            }

            // && binds tighter than ||. The keeper heads for the exit point when there is no
            // intercept, or when the intercept comes after the ball's predicted exit and an exit
            // time exists.
            bool headForExit = this.interceptTime < 0 || this.interceptTime > ( Ball.instance.predictedExitBoundsTime - Platform.gameTime ) && Ball.instance.predictedExitBoundsTime > 0;

            Vector3 moveTowards = headForExit
                ? Ball.instance.predictedExitBounds.ZeroY ()
                : this.interceptPosition.ZeroY ();
            
            if ( direct ) {
                // Override everything.
                moveTowards = Ball.instance.pos;
            } else {
                if ( Ball.instance.pos.y <= 3 ) {
                    if ( this.ballDistance < 10 ) {
                        ((UPlayer)this.playerPlatform).AnimKeeperGuard ();
                    } else {
                        ((UPlayer)this.playerPlatform).AnimNormal ();
                    }
                }
            }

            Vector3 lookTowards;


            // When the ball is within 7 of the other captain's target goal, the look target is the
            // unit vector along this captain's goal z, a point about one unit from the centre
            // spot.
            if ( Vector3.Distance ( Ball.instance.pos, this.captain.other.targetGoalPosition ) < 7 ) {
                lookTowards = (new Vector3 ( 0, 0, this.captain.targetGoalPosition.z )).normalized;
            } else {
                lookTowards = Ball.instance.pos;
            }


            // Outside 0.2 the keeper moves. Inside it snaps exactly onto the target with zero
            // velocity, and plays the air-ball wait when the ball is above 3.
            if ( Vector3.Distance ( moveTowards, pos ) > 0.2f ) {
                this.RunTowardsSimple ( moveTowards, speed, lookTowards );
            } else {

                if ( Ball.instance.pos.y > 3 ) {
                    this.playerPlatform.AnimWaitAirBall ();
                }
                this.vel = Vector3.zero;
                this.pos = moveTowards;
            }
        }

        public float StrafeTowardsAndStop ( Vector3 target, float speed, Vector3 face )
        {
            return RunTowardsSimple ( target, speed, face );
        }

        #endregion

        #region 

        void InputMoveRun ()
        {
            this.InputMoveRun ( this.pace );
        }

        void InputMoveRun ( float s )
        {
            // Only the captain's current joystick player may call this. Any other caller throws.
            if ( this.captain.joyPlayer != this ) {
                throw new System.Exception ( "Jostick assignment desync captain says: " + this.captain.joyPlayer +", I am " + this );
            }

            float angularSlow = 1 - Mathf.Abs ( angularVelocityAverage.Get () );

            this.currentMaxSpeed = s * angularSlow;

            Vector3 inputMoveDir = this.captain.input.stick [ 0 ].dir;

            // Dead zone of 0.01. Facing follows the stick only above 0.2, so small stick inputs
            // move the player without turning it.
            if ( inputMoveDir.magnitude > 0.01f )
            {
                this.vel = inputMoveDir;

                if ( this.vel.magnitude > 0.2f )
                {
                    facing = this.vel.normalized;
                }

                this.vel = this.vel.normalized;
                // The speed is curve(stick magnitude) × pace × turning slowdown. The vel setter
                // rounds the value at each of these three writes.
                this.vel *= Tunables.instance.player.playerInputSpeedCurve.f ( inputMoveDir.magnitude );
                this.vel *= currentMaxSpeed;
            }
            else
            {
                this.vel = Vector3.zero;
            }

        }

        Vector3 currentAIStick;

        void InputMoveRunAIImmediate ( float s, Vector3 direction )
        {
            // Resets the stored stick when nearly stopped. The next line then overwrites it with
            // direction, so vel is always direction × s.
            if ( this.vel.magnitude < 0.1f ) {
                currentAIStick = Vector3.zero;
            }

            Vector3 ds2 = direction - currentAIStick;
            float temp = ds2.magnitude;

            currentAIStick = direction; 
            currentAIStick.y = 0;

            if ( currentAIStick.magnitude > 0.01f )
            {
                this.vel = currentAIStick;
                facing = this.vel.normalized;

                this.vel = this.facing * s;
            } else {
                this.vel = Vector3.zero;
            }
        }

        Vector3 aiStick;

        /// <summary>
        /// The curve is evaluated at the magnitude of direction, which is 1 for the unit vectors
        /// the RunTowards helpers pass. leaveFacing keeps the current facing.
        /// </summary>
        void InputMoveRunAI ( float s, Vector3 direction, bool leaveFacing = false )
        {
            float angularSlow = 1 - Mathf.Abs ( angularVelocityAverage.Get () );

            this.currentMaxSpeed = s * angularSlow;

            if ( this.vel.magnitude < 0.1f ) {
                currentAIStick = Vector3.zero;
            }

            currentAIStick = direction;

            Vector3 ds2 = (direction - currentAIStick);
            float temp = ds2.magnitude;

            currentAIStick.y = 0;

            if ( currentAIStick.magnitude > 0.01f ) {
                this.vel = currentAIStick.normalized;
                this.vel *= Tunables.instance.player.playerInputSpeedCurve.f ( currentAIStick.magnitude );

                this.vel *= currentMaxSpeed;

                if( !leaveFacing) {
                    facing = currentAIStick.normalized;
                }
            } else {
                this.vel = Vector3.zero;
            }
        }

        /// <summary>
        /// Constant speed s scaled only by the turning slowdown. Both facing and vel follow the
        /// flattened direction.
        /// </summary>
        void InputMoveRunAISimple ( float s, Vector3 direction )
        {
            float angularSlow = 1 - Mathf.Abs ( angularVelocityAverage.Get () );

            this.currentMaxSpeed = s * angularSlow;
            currentAIStick = direction;

            currentAIStick.y = 0;

            float l = currentAIStick.magnitude;
            if (l > 0.01f)
            {
                facing = currentAIStick / l;

                this.vel = facing * currentMaxSpeed;

            } else {
                this.vel = Vector3.zero;
            }
        }

        #endregion

        /// <summary>
        /// Many routines here cast this to UPlayer, so it must be one.
        /// </summary>
        public PlayerPlatform playerPlatform;
        public Captain captain;

        #region Intercept Calculation

        /// <summary>
        /// A negative interceptTime means no intercept was found. lastInterceptFrame limits the
        /// calculation to once per frame.
        /// </summary>
        public float interceptTime = 0;
        public float lastInterceptTime = 0;
        public int lastInterceptFrame = 0;
        public float interceptTimeXZ = 0;

        public bool interceptFromAir = false;

        public Vector3 interceptPosition;
        public Vector3 interceptPositionXZ;

        void UpdateInterceptCalculationNow ()
        {
            InterceptCalculation ();
        }

        public void InterceptCalculation ()
        {
            // Cleared on every call, even when the once-per-frame guard skips the work.
            this.interceptFromAir = false;

            if ( lastInterceptFrame < Frame.frameCount ) {

                this.lastInterceptFrame = Frame.frameCount;
                this.lastInterceptTime = Platform.gameTime;
                Vector3 vec;

                // While the ball is held, the target is the possessor, intercepted linearly at
                // pace. Both positions get the same point.
                if ( Master.instance.currentPossessor != null && Master.instance.currentPossessor.touchingBall ) {

                    interceptTime = MathsX.LinearInterceptXZ ( out vec, pace, Master.instance.currentPossessor.pos - this.pos, Master.instance.currentPossessor.vel );

                    this.interceptPositionXZ = this.interceptPosition = this.pos + vec;

                    return;
                }

                // Solves at the mean of currentMaxSpeed and pace, so a player slowed by turning
                // predicts a later intercept.
                Ball.instance.SolveIntercept ( this.interceptResult, this.pos, ( this.currentMaxSpeed + pace ) / 2 );

                {
                    float candidateTime = interceptResult [ 0 ];

                    if ( candidateTime < 0 ) {
                        candidateTime = interceptResult [ 1 ];
                    }

                    // If all three candidates are negative, the intercept time stays negative.
                    if ( candidateTime < 0 ) {
                        candidateTime = interceptResult [ 2 ];
                    }

                    this.interceptTimeXZ = this.interceptTime = candidateTime;

                }

                if ( interceptTime > 0 ) {
                    Vector3 A = Ball.instance.FuturePosition ( interceptTime );
                    Vector3 B = Ball.instance.PredictedPosition ( interceptTime );
                    B = ( A + B ) / 2f;
                    B.y = A.y;
                    // interceptPositionXZ keeps this future ball position even when the air branch
                    // below replaces interceptPosition.
                    this.interceptPositionXZ = this.interceptPosition = Ball.instance.FuturePosition ( interceptTime );

                    if ( this.interceptPosition.y > 1 ) {
                       this.interceptFromAir = true;
                        // For a ball above 1 m, finds when it falls to height 1 and converts that
                        // time to one measured from now. If the keeper can arrive first, the time
                        // becomes drop time + minToReach/5, otherwise minToReach + 2. Example at
                        // pace 8 with drop time 2: 10 m away gives 1.25, so 2.25; 24 m away gives
                        // 3, so 5.
                        Ball.PositionTime tn = Ball.instance.SolvePredictionForHeightSimple ( this.interceptTime, 1 );

                        this.interceptPosition = tn.p;
                        float time = tn.t + tn.tStart - ( Platform.gameTime - Ball.instance.integratorStartTime ) ;
                        Vector3 delta = this.pos - this.interceptPosition.ZeroY ();
                        float minToReach = delta.magnitude / pace;
                        if ( minToReach < time ) {
                            this.interceptTime = time + minToReach / 5;
                        } else {
                            this.interceptTime = minToReach + 2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spring-damper nudge applied to the ball each call: strength × (point dist ahead along
        /// facing at height targy − ball position), minus damp × (ball velocity − player velocity ×
        /// playerSpeedFactor).
        /// </summary>
        void Magnet ( Ball ball, float strength, float damp, float dist, float targy, float playerSpeedFactor )
        {
            Vector3 futurePos = this.facing * dist + this.pos;
            futurePos.y = targy;
            Vector3 currentVel = this.vel * playerSpeedFactor;
            Vector3 pushTowards = futurePos - ball.pos;
            Vector3 dampVel = ball.vel - currentVel;
            Vector3 final = pushTowards * strength - dampVel * damp;
            ball.vel += final;
        }

        /// <summary>
        /// Same spring-damper as Magnet, pulling toward an explicit target instead of a point ahead
        /// of the player.
        /// </summary>
        void Magnet2 ( Ball ball, float strength, float damp, Vector3 target, float playerSpeedFactor )
        {
            Vector3 currentVel = this.vel * playerSpeedFactor;
            Vector3 pushTowards = target - ball.pos;
            Vector3 dampVel = ball.vel - currentVel;
            Vector3 final = pushTowards * strength - dampVel * damp;
            ball.vel += final;
        }
        #endregion

        void InputMoveTrap ( float speedFactor = 0.5f )
        {
            // No turning slowdown while trapping. The dead zone is 0.1 and speed is scaled by
            // speedFactor, half by default.
            this.currentMaxSpeed = this.pace;
            if ( this.captain.input.stick [ 0 ].dir.magnitude > 0.1f ) {
                this.vel = this.captain.input.stick [ 0 ].dir;
                this.vel = this.vel.normalized * Tunables.instance.player.playerInputSpeedCurve.f ( this.vel.magnitude ) * this.currentMaxSpeed * speedFactor;
            } else {
                this.vel = Vector3.zero;
            }
        }

        void ShootKick ( Vector3 dir, float speed, float vert, float boost = 1 )
        {
            // Rounded before the boost is applied, so a boost other than 1 yields an unrounded
            // ball velocity.
            Vector3 ballVel = (dir.normalized * speed + Vector3x.Y * vert).Round ( 10000 );

            Ball.instance.vel = ballVel * boost;

            // Lifts a grounded ball to at least 0.111 so that the kick starts above the ground.
            if ( Ball.instance.pos.y < 0.111f ) {
                Ball.instance.pos = new Vector3 ( Ball.instance.pos.x, 0.111f, Ball.instance.pos.z );
            }

            // Passes the kick speed divided by 30. For speed 27 and vert 12 the magnitude is about
            // 29.5, so about 0.98.
            AudioManager.instance.KickBallShoot ( ( ballVel * boost ).magnitude / 30 ); 
        }

        Vector3 dirFace
        {
            get {
                // Below useFaceVelThreshold the facing is used, because the velocity direction is
                // unreliable when nearly still.
                float speed = this.vel.magnitude;
                if ( speed < Tunables.instance.player.useFaceVelThreshold ) {
                    return this.facing;
                }
                return this.vel / speed;
            }
        }

        bool PassKick ( out Vector3 v, out Player receiver, Vector3 dir )
        {
            // Debug.DrawRay only shows in the editor or development builds. The pass itself comes
            // from AIActionLogic.PassSearch.
            Debug.DrawRay ( this.pos + Vector3x.Y, dir, Color.white, 1 );

            Vector3 passVel = Vector3.zero;
            Player friend = AIActionLogic.PassSearch ( out passVel, this, dir );

            if ( friend != null ) {
                v = passVel;
                receiver = friend;
                return true;
            }

            v = Vector3.zero;
            receiver = null;
            return false;
        }

        /// <summary>
        /// Conditional: calls to these overloads are removed at compile time unless
        /// DEBUG_FACILITIES is defined.
        /// </summary>
        [System.Diagnostics.Conditional ( "DEBUG_FACILITIES" )]
        void DebugEvent ( string s )
        {
        }

        [System.Diagnostics.Conditional ( "DEBUG_FACILITIES" )]
        void DebugEvent ()
        {
        }

#region AI

        public bool amChasing = false;

        #region New AI
        public bool waiting;
        public bool actionInProgress = false;
        float lastTrapFlick;
        const float collisionDistance = 1;

        void StrafeDecision ( float speed )
        {
            // Strafe and Dribble differ only in the action stored. Both copy the dribble search
            // point into aiPassPoint and stamp the owner, game time and frame.
            this.captain.lastAIDecision.decision = Action.Strafe;
            this.captain.lastAIDecision.aiDribbleSpeed = speed;
            this.captain.lastAIDecision.aiOwner = this;
            this.captain.lastAIDecision.aiDecisionTime = Platform.gameTime;
            this.captain.lastAIDecision.aiPassPoint = AIActionLogic.dribbleSearchState.point;
            this.captain.lastAIDecision.aiDecisionTime = Platform.gameTime;
            this.captain.lastAIDecision.aiDecisionFrame = Frame.frameCount;
        }

        void DribbleDecision ( float speed )
        {
            this.captain.lastAIDecision.decision = Action.Dribble;
            this.captain.lastAIDecision.aiDribbleSpeed = speed;
            this.captain.lastAIDecision.aiOwner = this;
            this.captain.lastAIDecision.aiDecisionTime = Platform.gameTime;
            this.captain.lastAIDecision.aiPassPoint = AIActionLogic.dribbleSearchState.point;
            this.captain.lastAIDecision.aiDecisionTime = Platform.gameTime;
            this.captain.lastAIDecision.aiDecisionFrame = Frame.frameCount;
        }

        /// <summary>
        /// Leaves speed, point and receiver from the previous decision in place.
        /// </summary>
        void NoDecision ()
        {
            this.captain.lastAIDecision.decision = Action.None;
            this.captain.lastAIDecision.aiOwner = this;
            this.captain.lastAIDecision.aiDecisionTime = Platform.gameTime;
            this.captain.lastAIDecision.aiDecisionFrame = Frame.frameCount;
        }

        /// <summary>
        /// Reads the last pass search result, so PassSearch must have run first. The stored point
        /// is passDistance along the unit angle outdir from the current position.
        /// </summary>
        void PassDecision ()
        {
            this.captain.lastAIDecision.decision = Action.Pass;
            this.captain.lastAIDecision.aiOwner = this;
            this.captain.lastAIDecision.aiDecisionTime = Platform.gameTime;
            this.captain.lastAIDecision.aiDecisionFrame = Frame.frameCount;
            this.captain.lastAIDecision.aiPassReceiver = AIActionLogic.passSearchState.friend;
            this.captain.lastAIDecision.aiPassTime = AIActionLogic.passSearchState.passTime;
            this.captain.lastAIDecision.aiPassPoint = this.pos + Vector3x.FromUnitAngle ( AIActionLogic.passSearchState.outdir ) * AIActionLogic.passSearchState.passDistance;
        }

        bool lastBallHit;

        float lastShootCheck;

        public bool inWall = false;
        public int spot;
        /// <summary>
        /// Static, so it is shared by every player on both teams.
        /// </summary>
        public static Player currentActionSolverOwner = null;

        public float ballDistance;

        public UAnimData.SearchThread animSearch;
        public UAnimData.Solution solCopy;

        float saveDecisionTime = 0;

        Vector3 coverTarget = default(Vector3);
        bool firstCoverTarget;

        int decision = 0;

        public static string debugKeeperState;
              

        bool reactionTimeState = false;

        bool backPassFlag = false;

        float lastKeeperPossessionGain = 0;

        float flickFatigueScore = 0;

        float lastDribbleKick;

        #endregion

        #endregion

        #endregion

    }
}
