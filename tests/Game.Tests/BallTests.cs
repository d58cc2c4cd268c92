using Game;
using UnityEngine;
using Xunit;

public class BallTests
{
	/// <summary>
	/// One fixed step; step counts stand for times here, so 90 steps are checked against a 1.5 s
	/// shot and 60 against a 1 s one.
	/// </summary>
	const float dt = Platform.fixedDeltaTime;
	static float R { get { return Tunables._.ball.radius; } }

	static Ball NewBall(Vector3 pos)
	{
		// Time restarts at zero for each ball, so touch and integrator start times are measured
		// from the moment the ball is made.
		Platform.gameTime = 0;
		Ball._ = new Ball(null);
		Ball._.pos = pos;
		return Ball._;
	}

	static void Steps(Ball b, int n)
	{
		for (int i = 0; i < n; i++)
		{
			// The clock moves before StepUpdate, so each step integrates up to the new game time.
			Platform.gameTime += dt;
			b.StepUpdate();
		}
	}

	static void Near(Vector3 expected, Vector3 actual, float tolerance)
	{
		Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", got " + actual);
	}

	[Fact]
	public void ShootBallIsOnItsTargetAtItsTime()
	{
		// A ground target, and one in the air with swerve that the solver must allow for.
		var b = NewBall(new Vector3(0, 0, 0));
		// The target lies on the ground, so the ball's centre is expected one radius above it.
		b.ShootBall(new Vector3(20, 0, 15), 1.5f, Vector3.zero);
		Steps(b, 90);
		Near(new Vector3(20, R, 15), b.pos, 0.03f);

		b = NewBall(new Vector3(3, R, -20));
		b.ShootBall(new Vector3(-2, 1.8f, 8), 1f, new Vector3(120, 30, 0));
		Steps(b, 60);
		Near(new Vector3(-2, 1.8f, 8), b.pos, 0.03f);
		// After 60 steps the clock reads about 1 s, so this checks that lastBallTouch is the time
		// ShootBall was called, 1 s before arrival.
		Assert.Equal(Platform.gameTime - 1f, b.lastBallTouch, 0.001f);
	}

	[Fact]
	public void PredictionsAgreeWithTheIntegratedFlight()
	{
		// A short lob that bounces, then rolls.
		var b = NewBall(new Vector3(0, R, 0));
		b.ShootBall(new Vector3(6, 0, 12), 1f, new Vector3(0, 0, 40));
		float[] at = { 0.5f, 1.25f, 2.5f, 4f };
		var predicted = new Vector3[at.Length];
		// All predictions are taken before any stepping and compared with the stepped ball later.
		for (int i = 0; i < at.Length; i++) predicted[i] = b.FuturePosition(at[i]);
		var down = b.SolvePredictionForHeightSimple(0.2f, 1f);
		var from = new Vector3(15, 0, 25);
		var times = new float[3];
		// Unused slots come back negative; the first is where a runner starting at from at 5 units
		// per second reaches the ball, so its horizontal distance equals 5 * t.
		b.SolveIntercept(times, from, 5f);

		Assert.True(times[0] > 0 && times[1] < 0 && times[2] < 0, string.Join(",", times));
		Assert.Equal(5f * times[0], Vector3x.DistanceZeroY(b.FuturePosition(times[0]), from), 0.01f);
		// Holds only when tStart equals the time already run since the integrator started.
		Assert.Equal(down.t, down.t + down.tStart - (Platform.gameTime - b.integratorStartTime));

		int stepped = 0;
		var checks = new (float, System.Action)[] {
			(down.t, () => Assert.Equal(1f, b.pos.y, 0.05f)),
			(at[0], () => Near(predicted[0], b.pos, 0.001f)),
			(at[1], () => Near(predicted[1], b.pos, 0.001f)),
			(times[0], () => Assert.Equal(5f * times[0], Vector3x.DistanceZeroY(b.pos, from), 0.1f)),
			(at[2], () => Near(predicted[2], b.pos, 0.001f)),
			(at[3], () => Near(predicted[3], b.pos, 0.001f)) };
		// Sorting by time lets the loop only step forwards, running just the steps still missing
		// for each check.
		System.Array.Sort(checks, (x, y) => x.Item1.CompareTo(y.Item1));
		foreach (var (t, check) in checks)
		{
			// Rounds to the nearest whole step; at[0] = 0.5 becomes round(0.5 / dt) steps from the
			// shot.
			int n = (int)System.Math.Round(t / dt);
			Steps(b, n - stepped);
			stepped = n;
			check();
		}
		// After 4 s the lob has bounced and rolled to rest with its centre exactly one radius up.
		Assert.Equal(R, b.pos.y);
	}

	[Fact]
	public void ABallRollingOverATouchLineIsOffPitchWhereAndWhenPredicted()
	{
		var b = NewBall(new Vector3(30, R, 10));
		b.vel = new Vector3(8, 0, 4);
		Steps(b, 1);
		// One step is enough to set a prediction: the ball leaves where its centre is one radius
		// beyond x = Tunables.pitchWidth.
		Assert.Equal(Tunables.pitchWidth + R, b.predictedExitBounds.x, 0.001f);
		Vector3 exit = b.predictedExitBounds;
		float exitTime = b.predictedExitBoundsTime;
		Assert.True(exitTime > Platform.gameTime);

		while (!b.OffPitch())
		{
			// OffPitch must not turn true before the predicted time, and must turn true within one
			// step after it.
			Assert.True(Platform.gameTime < exitTime);
			Steps(b, 1);
		}
		Assert.True(Platform.gameTime - exitTime < dt + 1e-4f);
		Near(exit, b.pos, 0.2f);
		// Once the ball is off the pitch the prediction time goes negative.
		Assert.True(b.predictedExitBoundsTime < 0);
	}

	[Fact]
	public void AHeldBallStaysInTheHandsUntilReleased()
	{
		var b = NewBall(new Vector3(0, 1, 40));
		b.vel = new Vector3(0, 0, 20);
		var hands = new Vector3(0.2f, 1.2f, 50);
		for (int i = 0; i < 10; i++)
		{
			Platform.gameTime += dt;
			// BallHeld each step before StepUpdate pins the ball to the hands despite its 20 units
			// per second velocity.
			b.BallHeld(1, null, hands);
			b.StepUpdate();
			Assert.Equal(hands, b.pos);
		}
		Assert.Equal(hands, b.FuturePosition(2f));
		// Released to a ground point, the ball settles there with its centre at radius height
		// within 30 steps.
		b.ReleaseBallFromHold(null, new Vector3(0, 0, 49));
		Steps(b, 30);
		Assert.Equal(new Vector3(0, R, 49), b.pos);
	}
}
