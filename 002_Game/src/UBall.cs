using System;
using UnityEngine;

/// <summary>
/// The ball's engine-side view.
/// </summary>
public class UBall : Game.BallPlatform
{
	public static UBall _;

	public Vector3 posND { get { throw new NotImplementedException("#3"); } }
}
