using System;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// The ball: gravity, air drag, swerve, bounce and rolling friction integrated at the fixed step.
	/// The predictions step the same model ahead into a path of positions, one per fixed step from
	/// now, ending when the ball comes to rest or at the prediction horizon.
	/// </summary>
	public class Ball : Entity
	{
		public static Ball _;
		public static Ball instance { get { return _; } }
		public static Ball inPlay { get { return _; } }

		public class PositionTime
		{
			public Vector3 p;
			public float t;
			public float tStart;
		}

		public class AngularPhysics
		{
			public Vector3 angularVelocity;
		}

		public Ball(BallPlatform platform)
		{
			ballPlatform = platform;
			_pos = new Vector3(0, B.radius, 0);
			path = new Vector3[(int)(B.predictionTime * Platform.framesPerSec) + 1];
		}

		public AngularPhysics angularPhysics = new AngularPhysics();
		public BallPlatform ballPlatform;
		/// <summary> The game time of the last outside change of the ball's motion. </summary>
		public float integratorStartTime;
		public float lastBallTouch;
		public Vector3 predictedExitBounds;
		public float predictedExitBoundsTime;

		static Tunables.BallTunables B { get { return Tunables._.ball; } }
		const float dt = Platform.fixedDeltaTime;

		Vector3 _pos, _vel, swerve;
		bool held;
		readonly Vector3[] path;
		int pathCount;	// 0: the path must be recomputed
		bool pathAtRest;

		public override Vector3 pos { get { return _pos; } set { _pos = value; Changed(); } }
		public override Vector3 vel { get { return _vel; } set { _vel = value; Changed(); } }

		void Changed()
		{
			integratorStartTime = Platform.gameTime;
			pathCount = 0;
		}

		/// <summary>
		/// One fixed step of the model. Without ground the ball flies through it, as ShootBall's
		/// solver assumes.
		/// </summary>
		static void Step(ref Vector3 p, ref Vector3 v, ref Vector3 s, bool ground)
		{
			var b = B;
			if (ground && p.y <= b.radius + 0.001f && v.y <= 0 && v.y > -b.minBounceSpeed)
			{
				v.y = 0;
				float h = v.magnitude;
				float nh = h - (b.rollingDeceleration + b.drag * h * h) * dt;
				v = nh > 0 ? v * (nh / h) : Vector3.zero;
				p += v * dt;
				p.y = b.radius;
			}
			else
			{
				v += (s * b.swerveScale - v * (b.drag * v.magnitude)) * dt;
				v.y -= b.gravity * dt;
				p += v * dt;
				if (ground && p.y < b.radius)
				{
					p.y = b.radius;
					if (v.y < 0)
					{
						v.y = -v.y * b.restitution;
						if (v.y < b.minBounceSpeed) v.y = 0;
						v.x *= b.bounceFriction;
						v.z *= b.bounceFriction;
						s *= b.bounceFriction;
					}
				}
			}
			s *= 1f - b.swerveDecay * dt;
		}

		public void StepUpdate()
		{
			if (!held)
				Step(ref _pos, ref _vel, ref swerve, true);
			angularPhysics.angularVelocity *= 1f - B.spinDecay * dt;
			UpdatePath();
		}

		static bool Out(Vector3 p)
		{
			return Mathf.Abs(p.x) > Tunables.pitchWidth + B.radius || Mathf.Abs(p.z) > Tunables.pitchLength + B.radius;
		}

		void UpdatePath()
		{
			Vector3 p = _pos, v = _vel, s = swerve;
			path[0] = p;
			int n = 1;
			pathAtRest = held || (v.sqrMagnitude == 0 && p.y <= B.radius + 0.001f);
			while (!pathAtRest && n < path.Length)
			{
				Step(ref p, ref v, ref s, true);
				path[n++] = p;
				pathAtRest = v.sqrMagnitude == 0;
			}
			pathCount = n;

			predictedExitBoundsTime = -1;
			predictedExitBounds = path[n - 1];
			if (Out(path[0])) return;
			for (int i = 1; i < n; i++)
			{
				if (!Out(path[i])) continue;
				Vector3 a = path[i - 1], c = path[i];
				float X = Tunables.pitchWidth + B.radius, Z = Tunables.pitchLength + B.radius, f = 1;
				if (Mathf.Abs(c.x) > X) f = Mathf.Min(f, (Mathf.Sign(c.x) * X - a.x) / (c.x - a.x));
				if (Mathf.Abs(c.z) > Z) f = Mathf.Min(f, (Mathf.Sign(c.z) * Z - a.z) / (c.z - a.z));
				predictedExitBounds = Vector3.Lerp(a, c, f);
				predictedExitBoundsTime = Platform.gameTime + (i - 1 + f) * dt;
				return;
			}
		}

		void EnsurePath()
		{
			if (pathCount == 0) UpdatePath();
		}

		/// <summary>
		/// Sets the velocity so that the ball, in free flight under this model, is at target after
		/// flightTime: a drag-free guess corrected by stepping the flight.
		/// </summary>
		public void ShootBall(Vector3 target, float flightTime, Vector3 swerve)
		{
			held = false;
			if (_pos.y < B.radius) _pos.y = B.radius;
			target.y = Mathf.Max(target.y, B.radius);
			float T = Mathf.Max(flightTime, dt);
			Vector3 v = (target - _pos) / T;
			v.y += 0.5f * B.gravity * T;
			for (int k = 0; k < 30; k++)
			{
				Vector3 e = target - FlightPosition(v, swerve, T);
				if (e.sqrMagnitude < 1e-6f) break;
				v += e / T;
			}
			this.swerve = swerve;
			vel = v;
			TouchBall();
		}

		Vector3 FlightPosition(Vector3 v, Vector3 s, float T)
		{
			float f = T / dt;
			int n = (int)f;
			Vector3 p = _pos, a = p;
			for (int i = 0; i <= n; i++)
			{
				a = p;
				Step(ref p, ref v, ref s, false);
			}
			return Vector3.Lerp(a, p, f - n);
		}

		public void SetVelocity(Vector3 v)
		{
			held = false;
			vel = v;
			TouchBall();
		}

		public void AddVelocity(Vector3 v) { vel = _vel + v; }
		public void SetSwerve(Vector3 s) { swerve = s; pathCount = 0; }
		public void AddSwerve(Vector3 s) { swerve += s; pathCount = 0; }
		public void TouchBall() { lastBallTouch = Platform.gameTime; }

		/// <summary> Called each step while a keeper holds the ball at p. </summary>
		public void BallHeld(int flags, Player holder, Vector3 p)
		{
			held = true;
			_vel = swerve = Vector3.zero;
			pos = p;
			TouchBall();
		}

		public void ReleaseBallFromHold(Player holder, Vector3 p)
		{
			held = false;
			_vel = swerve = Vector3.zero;
			p.y = Mathf.Max(p.y, B.radius);
			pos = p;
		}

		/// <summary> True once the whole ball is over a touch line or a goal line. </summary>
		public bool OffPitch() { return Out(_pos); }

		public Vector3 FuturePosition(float t)
		{
			EnsurePath();
			float f = Mathf.Max(t, 0) / dt;
			int i = (int)f;
			if (i >= pathCount - 1) return path[pathCount - 1];
			return Vector3.Lerp(path[i], path[i + 1], f - i);
		}

		/// <summary> A cheaper prediction: a drag-free, swerve-free flight that stops at the ground. </summary>
		public Vector3 PredictedPosition(float t)
		{
			if (held) return _pos;
			Vector3 p = _pos + _vel * t;
			p.y = Mathf.Max(p.y - 0.5f * B.gravity * t * t, B.radius);
			return p;
		}

		/// <summary>
		/// Fills times with the first 3 times (seconds from now, negative for none) at which a
		/// runner from `from` at `speed` can meet the ball's ground track: the times at which the
		/// ball comes within the runner's reach, speed * t.
		/// </summary>
		public void SolveIntercept(float[] times, Vector3 from, float speed)
		{
			EnsurePath();
			times[0] = times[1] = times[2] = -1;
			int k = 0;
			float prev = 0;
			for (int i = 0; i < pathCount && k < 3; i++)
			{
				float f = Vector3x.DistanceZeroY(path[i], from) - speed * i * dt;
				if (f <= 0 && (i == 0 || prev > 0))
					times[k++] = i == 0 ? 0 : (i - 1 + prev / (prev - f)) * dt;
				prev = f;
			}
			if (k < 3 && prev > 0 && pathAtRest && speed > 0)
				times[k] = Vector3x.DistanceZeroY(path[pathCount - 1], from) / speed;
		}

		/// <summary>
		/// Where and when (t from now, tStart since integratorStartTime) the ball, after t, comes
		/// down through height; the path's end when it does not.
		/// </summary>
		public PositionTime SolvePredictionForHeightSimple(float t, float height)
		{
			EnsurePath();
			var r = new PositionTime { p = path[pathCount - 1], t = (pathCount - 1) * dt, tStart = Platform.gameTime - integratorStartTime };
			for (int i = Mathf.Max(1, (int)(t / dt) + 1); i < pathCount; i++)
			{
				Vector3 a = path[i - 1], c = path[i];
				if (c.y > height || a.y <= height) continue;
				float f = (a.y - height) / (a.y - c.y);
				r.p = Vector3.Lerp(a, c, f);
				r.t = (i - 1 + f) * dt;
				break;
			}
			return r;
		}
	}
}
