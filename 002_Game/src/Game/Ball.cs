using System;
using UnityEngine;

namespace Game
{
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
		}

		public AngularPhysics angularPhysics = new AngularPhysics();
		public BallPlatform ballPlatform;
		public float integratorStartTime;
		public float lastBallTouch;
		public Vector3 predictedExitBounds;
		public float predictedExitBoundsTime;

		public void StepUpdate() { throw new NotImplementedException("#3"); }
		public void ShootBall(Vector3 target, float flightTime, Vector3 swerve) { throw new NotImplementedException("#3"); }
		public void SetVelocity(Vector3 v) { throw new NotImplementedException("#3"); }
		public void AddVelocity(Vector3 v) { throw new NotImplementedException("#3"); }
		public void SetSwerve(Vector3 s) { throw new NotImplementedException("#3"); }
		public void AddSwerve(Vector3 s) { throw new NotImplementedException("#3"); }
		public void TouchBall() { throw new NotImplementedException("#3"); }
		public void BallHeld(int flags, Player holder, Vector3 p) { throw new NotImplementedException("#3"); }
		public void ReleaseBallFromHold(Player holder, Vector3 p) { throw new NotImplementedException("#3"); }
		public bool OffPitch() { throw new NotImplementedException("#3"); }
		public Vector3 FuturePosition(float dt) { throw new NotImplementedException("#3"); }
		public Vector3 PredictedPosition(float dt) { throw new NotImplementedException("#3"); }
		public void SolveIntercept(float[] times, Vector3 from, float speed) { throw new NotImplementedException("#3"); }
		public PositionTime SolvePredictionForHeightSimple(float t, float height) { throw new NotImplementedException("#3"); }
	}
}
