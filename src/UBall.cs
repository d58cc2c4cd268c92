using System;
using UnityEngine;

/// <summary>
/// The ball's engine-side view: each frame its transform follows the ball and turns with its spin.
/// The kick feedback is only remembered (the last shot's direction and the number of taps).
/// </summary>
public class UBall : Game.BallPlatform
{
	public static UBall _;

	public Vector3 lastShootFeedback;
	public int taps;

	public Vector3 posND { get { return transform.position; } }

	void Awake()
	{
		_ = this;
	}

	void Update()
	{
		if (Game.Ball._ == null)
			return;
		transform.position = Game.Ball._.pos;
		Vector3 w = Game.Ball._.angularPhysics.angularVelocity;
		if (w.sqrMagnitude > 0)
			transform.rotation = Quaternion.AngleAxis(w.magnitude * Mathf.Rad2Deg * Time.deltaTime, w.normalized) * transform.rotation;
	}

	public override void ShootFeedback(Vector3 d) { lastShootFeedback = d; }
	public override void TapFeedback() { taps++; }
}
