using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Rand = UnityEngine.Random;
using Input = UnityEngine.Input;
using KeyCode = UnityEngine.KeyCode;

namespace Game {

public partial class Player : Entity {

	/****************************************************************/
	// Base

	public partial class OneShotAnim_Thread : ProcThread {

		public delegate bool CheckCatch(Vector3 p);
		public delegate void Callback();

		/// <summary>
		/// cpIndex below zero means the first contact entry whose animIdx matches animIndex is
		/// used. catchBall can still be cleared later by checkCatch or DoNotCatchBall.
		/// </summary>
		public OneShotAnim_Thread(Player player, int animIndex, bool shouldCatchBall, bool haltWhenBallHeld, int cpIndex = -1, CheckCatch checkCatch = null)
		{
			this.player = player;
			this.catchBall = shouldCatchBall;
			this.cpIndex = cpIndex;

			AddProc(_OneShotAnim_(animIndex, haltWhenBallHeld, checkCatch));
		}

		/// <summary>
		/// The callback runs every frame, including the frame on which completion is seen. The loop
		/// ends once isCompleted is set.
		/// </summary>
		public System.Collections.IEnumerable _WaitTillComplete_(Callback callback = null)
		{
			yield return initialised;
			while (Loop())
			{
				if (callback != null)
					callback();
				if (isCompleted)
					break;
				yield return null;
			}
		}

		public bool            isCompleted { get; private set; }
		public Vector3         animStartPos { get; private set; }

		void UpdateGamePosition()
		{
			Vector3 animOffset = player.playerPlatform.GetCalibratedAnimOffset();
			// The mesh we use is not adhreing to scale of the id, so we scale Z manually here, as we move from one to the other
			animOffset.z /= 1.154701f;
			player.pos = (animStartPos + animOffset).Round( 1000f );
		}

		/// <summary>
		/// This clamps the ball-held point to the penalty area at whichever end the sign of z
		/// picks. Only X and Z move animStartPos. For example, with a half width of 20 and a
		/// desired x of 22, animStartPos.x shifts by -2.
		/// </summary>
		void ShiftToKeepCPWithinPenaltyArea()
		{
			float addHalf = 0f;

			Vector3 desiredPos = player.playerPlatform.GetBallHeldCalibratedOffset() + animStartPos;
			Vector3 t = desiredPos;

			// Constrain animation to penalty area
			if (t.x < -Tunables.penaltyAreaHalfWidth - addHalf)
				t.x = -Tunables.penaltyAreaHalfWidth - addHalf;
			if (t.x >  Tunables.penaltyAreaHalfWidth + addHalf)
				t.x =  Tunables.penaltyAreaHalfWidth + addHalf;
			if (t.z > 0f)
			{
				if (t.z < Tunables.pitchLength - Tunables.penaltyAreaLength - addHalf)
					t.z =  Tunables.pitchLength - Tunables.penaltyAreaLength - addHalf;
				if (t.z > Tunables.pitchLength + addHalf)
					t.z =  Tunables.pitchLength + addHalf;
			}
			else
			{
				if (t.z > -Tunables.pitchLength + Tunables.penaltyAreaLength - addHalf)
					t.z = -Tunables.pitchLength + Tunables.penaltyAreaLength - addHalf;
				if (t.z < -Tunables.pitchLength - addHalf)
					t.z = -Tunables.pitchLength - addHalf;
			}

			// Shift the sanpshot position so that it is within the area
			animStartPos += (t - desiredPos).ZeroY();

			// Shift the snapshot back to the same visual position by the same amount (this won't actually move the platform, just the holding pivot, using the knowledge of the previous position)
			// but note we can use the visual position immediately this frame (a call to this function will be followed by UpdateGamePosition() and that will update it anyway)
			player.playerPlatform.ShiftVisualPosition((t - desiredPos).ZeroY());
		}

		System.Collections.IEnumerable _OneShotAnim_(int animIndex, bool holdAnimAtBallContact = false, CheckCatch checkCatch = null)
		{
			ballHeld = false;

			// If the thread exits while holding, this releases the ball at the current hold point
			// so it is never left attached. Zeroing Y puts the player back on the ground.
			OnExit( delegate() {
				if (ballHeld)
				{
					Ball._.ReleaseBallFromHold( player, player.playerPlatform.GetBallHeldCalibratedOffset() + player.pos );
				}
				player.playerPlatform.HoldOneShotAnim( false );
				player.playerPlatform.AnimNormal();
				player.pos = player.pos.ZeroY();
				return true;
			} );

			yield return immediate;

			animStartPos = player.pos;

			player.playerPlatform.PlayOneShotCPAnim(animIndex);

			// When cpIndex is negative, a contact for animIndex must exist. FindIndex returns -1
			// otherwise, and the lookup below then throws.
			int contactIndex = cpIndex >= 0 ? cpIndex : UAnimData.mDB.contacts.FindIndex(n => n.animIdx == animIndex);
			float startHold = UAnimData.mDB.contacts[contactIndex].time;
			float endHold   = UAnimData.mDB.anims[animIndex].ballReleaseTime;

			// wait til ball contact
			while (Loop())
			{
				if (constrainBallToPenaltyArea)
					ShiftToKeepCPWithinPenaltyArea();

				player.pos = ( animStartPos + player.playerPlatform.GetCalibratedAnimOffset() ).Round( 1000f );

				float t = player.playerPlatform.currentAnimTime;
				// Contact counts up to 1.5 fixed steps early, so a frame that stops just short of
				// the contact time still triggers. At 60Hz it fires once t exceeds startHold -
				// 0.025.
				if ( (t - startHold).Round( 1000f ) > -Platform.fixedDeltaTime * 1.5f )
				{
					// Inform Ball that it is supposed to be held
					ballHeld = true;

					// Hold off the one-shot anim
					if (holdAnimAtBallContact)
						player.playerPlatform.HoldOneShotAnim(true);

					break;
				}

				// Wait some frames, as long as it takes
				UpdateGamePosition();
				yield return null;
			}

			// checkCatch is evaluated once, at contact, against the hold point taken from
			// animStartPos.
			if (checkCatch != null)
			{
				bool shouldCatch = checkCatch( player.playerPlatform.GetBallHeldCalibratedOffset() + animStartPos );
				if (!shouldCatch)
					catchBall = false;
			}
				
			UpdateGamePosition();

			if (catchBall)
			{
				// Hold while ball held
				while (Loop())
				{
					if (constrainBallToPenaltyArea)
						ShiftToKeepCPWithinPenaltyArea();

					player.pos = ( animStartPos + player.playerPlatform.GetCalibratedAnimOffset() ).Round( 1000f );
					Vector3 pp = animStartPos + player.playerPlatform.GetCalibratedAnimOffset();

					Vector3 p = player.playerPlatform.GetBallHeldCalibratedOffset() + animStartPos;
					// Only the low two bits of the contact flags are passed.
					Ball._.BallHeld( UAnimData.mDB.contacts[ contactIndex ].flags & 0x3, player, p.Round( 1000f ) );
					// Spin decays by 6% per frame while the ball is held.
					Ball._.angularPhysics.angularVelocity *= 0.94f;

					float t = player.playerPlatform.currentAnimTime;
					// This also exits early if DoNotCatchBall was called mid-hold.
					if (t >= endHold || !catchBall)
					{
						ballHeld = false;
						break;
					}

					// Wait some frames, as long as it takes
					UpdateGamePosition();
					yield return null;
				}

				// Release the ball
				Ball._.ReleaseBallFromHold( player, player.playerPlatform.GetBallHeldCalibratedOffset() + animStartPos );
			}
			else
			{
				ballHeld = false;
			}

			// This plays out the rest of the animation, whether or not the ball was caught.
			while (Loop())
			{
				if (constrainBallToPenaltyArea)
					ShiftToKeepCPWithinPenaltyArea();

				player.pos = ( animStartPos + player.playerPlatform.GetCalibratedAnimOffset() ).Round( 1000f );

				if (player.playerPlatform.currentAnimTime >= player.playerPlatform.currentAnimLength)
					break;

				// Wait some frames, as long as it takes
				UpdateGamePosition();
				yield return null;
			}
			UpdateGamePosition();

			// This is set before parking in _DoNothing_, so waiters in _WaitTillComplete_ can see
			// it.
			isCompleted = true;

			yield return _DoNothing_();
		}

		public void		DoNotCatchBall()
		{
			catchBall = false;
		}

		public bool		IsBallHeld()
		{
			return ballHeld;
		}
	}

	/****************************************************************/
	// GameAnims

	public enum Action
	{
		None,
		Dribble,
		DribbleSlow,
		Pass,
		Shoot,
		Clear,
		Strafe
	}

	public delegate void WaitForAnimation();

	public System.Collections.IEnumerable LobKick(Vector3 d, bool lob, bool freeKick)
	{
		// This new system will replace the tap & curve system. Based on where the joystick is pointing at the end of the run up
		// Tap in the direction of the ball
		// Curve body in the direction of the joystick

		bool interruptable = false;
		// The player stays uninterruptable until a Player_GoalScorer message arrives.
		OnInterruptableQuery( () => interruptable );
		On( typeof( Messages.Player_GoalScorer ), m => { interruptable = true; return false; } ); // This message means the player will not be swapped as captain after scoring
		On( typeof( Messages.LosePossession ),    m => { return true; } ); // This message means the player will not be swapped as captain after possession loss
		On( typeof( Messages.SlideTackled     ),  m => { return true; } ); // If the player gets tackled in a sliding tackle, he just gets up
		On( typeof( Messages.KnockedYou       ),  m => { return true; } ); // If kayer gets caught in whistle of doom, he just gets up
		OnExit( delegate() { return true; } );
		yield return initialised;

		// Animation
		playerPlatform.AnimKick();

		if ( !lob )
			SendMessage( captain, new Messages.KickedBall() );

		Vector3 inputDir = captain.input.stick[ 0 ].dir;
		Vector3 touchAxis = Vector3.Cross( Vector3x.Y, d ).normalized;

		Vector3 sideAxis = Vector3.Cross( Vector3x.Y, inputDir ).normalized;

		Vector3[] history = captain.input.stick[ 0 ].history.ToArray();
		int historyOffset = 8;

		// The history must hold at least historyOffset samples. This reads the sample eight
		// entries before the newest.
		Vector3 prevInputDir = history[ history.Length - historyOffset ];

		float prevInputDirMag = prevInputDir.magnitude;
		float dMag = d.magnitude;

		float aftertouchModifier = 0;
		float dipModifier = 0;

		Vector3 delta = captain.input.stick[ 0 ].dir - prevInputDir;
		// Modifiers only build when the stick has moved toward the kick direction. Otherwise both
		// stay 0.
		if ( Vector3.Dot( delta, d ) > 0.0f )
		{
			for ( int i = 0; i < historyOffset; i++ )
			{
				Vector3 newDir = captain.input.stick[ 0 ].dir - prevInputDir;

				float dot = Vector3.Dot(
					history[ history.Length - i - 1 ], // Input vector   history^
					newDir                             // Output vector  history^ - prev_history^
				);

				// Aftertouch only counts the part of dot above 1, while dip counts dot clamped to
				// 0..1.
				aftertouchModifier += Mathf.Clamp( dot - 1f, 0f, 1 );
				dipModifier        += Mathf.Clamp( dot, 0f, 1 );
			}
		}
		aftertouchModifier /= historyOffset;
		dipModifier /= historyOffset;

		// An average aftertouch excess of 0.2 becomes 0.6, and anything above 1/3 saturates at 1
		// after the clamp.
		aftertouchModifier *= 3f;
		dipModifier *= 1f;

		aftertouchModifier = Mathf.Clamp( aftertouchModifier, 0f, 1f );
		dipModifier        = Mathf.Clamp( dipModifier , 0f, 1f );

		float testHeight = Tunables._.player.shotPowerCurveY.f( d.magnitude ) + /* hangBall is redundant - we don't have partial hang ball */ Tunables._.player.dipHeightCurve.f( aftertouchModifier ) - dipModifier*3f + 0.9f;
		float testPase   = Tunables._.player.shotPowerCurve.f( d.magnitude );

		// Any kick above 0.25 magnitude gets at least height 5.
		if ( testHeight < 5f && d.magnitude > 0.25f )
			testHeight = 5f;

		if ( lob )
				 ShootKick( d, 4f, 8f, 1f );
		else
			ShootKick( d, testPase, testHeight + ( freeKick ? 1 : 0 ), 1f + Tunables._.player.dipPowerCurve.f( aftertouchModifier ) );

		Referee._.SetLastTouch( this, true, true );
		joyBlock = true;
		joyLock  = false;

		float prevTime  = Platform.gameTime;
		// Aftertouch ramps from -aftertouchStart by aftertouchStart/aftertouchFrames per frame,
		// reaching 0 after aftertouchFrames frames.
		float aftertouch = -Tunables._.player.aftertouchStart;
		string lastInputDirString = String.Empty;
		int samples = 0;

		Referee._.InformOfShot();
		while (Loop())
		{
			vel *= 0.98f;
			FaceBall();

			if ( lob )
			{
				samples++;
				// Both sides are rounded to 1e-4 so float drift cannot add or skip a frame before
				// the window closes.
				if ( ( Platform.gameTime - prevTime ).Round( 10000f ) >= ( Platform.fixedDeltaTime * Tunables._.player.aftertouchFrames ).Round( 10000f ) )
					break;

				Ball._.AddVelocity( captain.input.stick[ 0 ].dir * 2f );
			}
			else
			{
				Vector3 stickDir = captain.input.stick[ 0 ].dir;

				samples++;

				float touchPase = -Vector3.Dot( stickDir, sideAxis );
				float testHang = 0f;

				if ( aftertouchModifier > 0f )
					testHang = Tunables._.player.dipStrengthCurve.f( aftertouchModifier );
				else
				{
					float dot = Vector3.Dot( stickDir, d.normalized );
					float absVecDif = Mathf.Clamp01( dMag - stickDir.magnitude );

					float c;
					if ( dot > 0f )
						c = absVecDif;
					else
						c = dMag - dot;

					if ( c > 0.01f )
						testHang -= Tunables._.player.aftertouchResponseY.f( c / 2f );
					else
						testHang += dipModifier;                              
				}

				if ( !freeKick )
					testHang = Mathf.Max( -0.8f, testHang );

				touchPase = Tunables._.player.aftertouchResponseXZ.f( touchPase );

				// The vertical term here is multiplied by 0, so only sideways curl comes from this
				// line. Vertical swerve is added below using v.
				Vector3 vel2 = 1.2f * ( (touchAxis * touchPase) + (Vector3x.Y * testHang * 0f) ) * Ball._.vel.magnitude / 20f;

				float v = Ball._.vel.magnitude;
				// This gives stronger vertical response for slower balls, with a floor of 25. For
				// example, v=0 gives about 176, v=20 gives about 26.7, and v=30 gives about 9.4,
				// which is raised to 25.
				v = Mathf.Max( 25f, ( 23077.0f + v * -446.18f ) / ( v * v + 131.08f ) );

				vel2 += 1.2f * (Vector3x.Y * testHang * 0.75f) * v / 20f;
				// Vertical swerve is kept within -2..2 per frame before scaling.
				vel2.y = Mathf.Clamp( vel2.y, -2f, 2f );

				Ball._.AddSwerve( vel2 * aftertouch );

				Ball._.TouchBall();
				
				aftertouch += Tunables._.player.aftertouchStart / Tunables._.player.aftertouchFrames;
				if ( ( Platform.gameTime - prevTime ).Round( 10000f ) >= ( Platform.fixedDeltaTime * Tunables._.player.aftertouchFrames ).Round( 10000f ) )
				{
					Referee._.InformOfAftertouchEnd();
					Ball._.TouchBall();
					break;
				}              
			}

			yield return null;
		}
	}

	public System.Collections.IEnumerable CommonPassShootHeader(Vector3 d)
	{
		// Before initialisation, feedback only shows for shots above 0.5. After initialisation it
		// always shows.
		if ( d.magnitude > 0.5f ) // don't show it for amazingly soft shots
			Ball._.ballPlatform.ShootFeedback( d );
		yield return initialised;
		Ball._.ballPlatform.ShootFeedback( d );
		yield return _ShootU_( d, false, false );
		Master._.ClearPossessor( this );
		yield return _PauseWait_( 0.5f );
		SendMessage( Referee._, new Messages.Referee_Go() );
	}
}

} // namespace Game
