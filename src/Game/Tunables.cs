using UnityEngine;

namespace Game
{
	/// <summary>
	/// The match's tuning values, in metres, seconds and metres per second. The pitch values are
	/// half extents about the centre spot: a 105 x 68 m pitch, the goals on the z ends.
	/// </summary>
	public class Tunables
	{
		public static Tunables _ = new Tunables();
		public static Tunables instance { get { return _; } }

		public const int MaxTeamSize = 11;

		public static float pitchLength = 52.5f;
		public static float pitchWidth = 34f;
		public static float penaltyAreaHalfWidth = 20.16f;
		public static float penaltyAreaLength = 16.5f;
		public static float goalHalfWidth = 3.66f;
		public static float goalHeight = 2.44f;
		public static float centerCircleRadius = 9.15f;
		public static float wallDistanceFromKicker = 9.15f;

		public static float farTouch = 0.8f;
		public static float farTouchY = 0.9f;

		public static float cornerShotZTarget = 8f;
		public static float cornerShotXAccurracy = 6f;
		public static float cornerShotZAccurracy = 3f;
		public static float cornerShotDuration = 1.5f;
		public static float cornerShotDurationAccurracy = 0.3f;

		public static float passSearchMargin = 0.2f;

		/// <summary>
		/// A piecewise linear curve through (x, y) points in rising x, flat beyond its ends.
		/// </summary>
		public class Curve
		{
			readonly float[] xs, ys;

			public Curve(params float[] points)
			{
				xs = new float[points.Length / 2];
				ys = new float[points.Length / 2];
				for (int i = 0; i < xs.Length; i++)
				{
					xs[i] = points[2 * i];
					ys[i] = points[2 * i + 1];
				}
			}

			public float f(float x)
			{
				if (x <= xs[0]) return ys[0];
				for (int i = 1; i < xs.Length; i++)
				{
					if (x <= xs[i])
						return Mathf.Lerp(ys[i - 1], ys[i], (x - xs[i - 1]) / (xs[i] - xs[i - 1]));
				}
				return ys[ys.Length - 1];
			}
		}

		public class PlayerTunables
		{
			public float speedFactor = 8f;
			public MovingAverage_fixed angularVelocityAverage = new MovingAverage_fixed(8, 8);
			public float useFaceVelThreshold = 1f;
			public float aftertouchStart = 1f;
			public int aftertouchFrames = 20;
			public Curve playerInputSpeedCurve = new Curve(0f, 0f, 0.2f, 0.15f, 1f, 1f);
			public Curve shotPowerCurve = new Curve(0f, 8f, 1f, 30f);
			public Curve shotPowerCurveY = new Curve(0f, 1f, 1f, 3f);
			public Curve dipHeightCurve = new Curve(0f, 0f, 1f, 4f);
			public Curve dipPowerCurve = new Curve(0f, 0f, 1f, 0.2f);
			public Curve dipStrengthCurve = new Curve(0f, 0f, 1f, 1.5f);
			public Curve aftertouchResponseY = new Curve(0f, 0f, 1f, 1f);
			public Curve aftertouchResponseXZ = new Curve(-1f, -1f, 1f, 1f);
			public Curve dribbleKickCurve = new Curve(0f, 2f, 1f, 11f);
			public Curve dribbleKickCurveY = new Curve(0f, 0.5f, 8f, 1.5f);
		}

		public class DribblingTunables
		{
			public float speedFactor = 0.85f;
			public float disengageDistance = 2f;
			public float magnetForwardDistanceStill = 0.3f;
			public float magnetForwardDistance = 0.7f;
			public float magnetHeight = 0.11f;
			public float stickyCosAngle = 0.7f;
			public float stickySpeed = 2f;
			public float magnetForce = 0.3f;
			public float magnetDamp = 0.3f;
			public float magnetPlayerSpeedFactor = 1f;
			public float stickySpinDamping = 0.9f;
			/// <summary> Negative: the side term steers the kicked ball back to the runner's line. </summary>
			public float magnetCentreCorrection = -1f;
			public float tapSpinFactor = 1f;
		}

		public class BallTunables
		{
			public float humanShootSpeed = 0.6f;
			public float cpuShootSpeed = 0.5f;

			public float GetShootSpeed(bool isHuman)
			{
				return isHuman ? humanShootSpeed : cpuShootSpeed;
			}

			public float radius = 0.11f;
			public float gravity = 9.81f;
			/// <summary> Air drag per metre: the deceleration is drag * speed². </summary>
			public float drag = 0.013f;
			public float restitution = 0.6f;
			/// <summary> A slower bounce ends in rolling. </summary>
			public float minBounceSpeed = 0.5f;
			/// <summary> The share of the horizontal speed and swerve kept at a bounce. </summary>
			public float bounceFriction = 0.85f;
			public float rollingDeceleration = 1.5f;
			/// <summary> Swerve to sideways/vertical acceleration (m/s² per unit). </summary>
			public float swerveScale = 0.05f;
			/// <summary> The shares of swerve and spin lost per second. </summary>
			public float swerveDecay = 1f;
			public float spinDecay = 0.5f;
			/// <summary> How far ahead the predictions step the ball, in seconds. </summary>
			public float predictionTime = 10f;
		}

		public PlayerTunables player = new PlayerTunables();
		public DribblingTunables dribbling = new DribblingTunables();
		public BallTunables ball = new BallTunables();
	}
}
