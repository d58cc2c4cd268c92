using System;
using UnityEngine;

/// <summary>
/// The match's clocks and its random numbers. gameTime advances by fixedDeltaTime each match step;
/// the random numbers come from one seeded generator, so a match started with the same seed plays
/// the same on every machine.
/// </summary>
public static class Platform {
	public const int framesPerSec = 60;
	public const float fixedDeltaTime = 1f / framesPerSec;

	public static float gameTime;
	public static float systemTime { get { return Time.realtimeSinceStartup; } }
	public static double universalTime { get { return ( DateTime.UtcNow - DateTime.UnixEpoch ).TotalSeconds; } }

	static System.Random random = new System.Random( 0 );

	public static void SetSeed( int seed ) {
		random = new System.Random( seed );
	}

	/// <summary> In [0, 1). </summary>
	public static float rand() {
		return (float)random.NextDouble();
	}

	/// <summary> In [0, n). </summary>
	public static int randInt( int n ) {
		return random.Next( n );
	}

	/// <summary> In [-r, r). </summary>
	public static float randPlusMinus( float r ) {
		return ( rand() * 2f - 1f ) * r;
	}

	/// <summary>
	/// A normal value with standard deviation 1 / k, kept in [-1, 1]: the larger k, the nearer 0.
	/// </summary>
	public static float RandNorm( float k ) {
		double u1 = 1.0 - random.NextDouble(), u2 = random.NextDouble();
		double n = Math.Sqrt( -2.0 * Math.Log( u1 ) ) * Math.Cos( 2.0 * Math.PI * u2 );
		return Mathf.Clamp( (float)n / k, -1f, 1f );
	}

	public static Vector3 Random( float xmin, float xmax, float ymin, float ymax, float zmin, float zmax ) {
		float x = xmin + rand() * ( xmax - xmin );
		float y = ymin + rand() * ( ymax - ymin );
		float z = zmin + rand() * ( zmax - zmin );
		return new Vector3( x, y, z );
	}

	/// <summary> Uniform over the disc of the given radius about centre, in the XZ plane. </summary>
	public static Vector3 RandomPositionInsideCircle( Vector3 centre, float radius ) {
		float r = radius * Mathf.Sqrt( rand() );
		float a = rand() * 2f * Mathf.PI;
		return centre + new Vector3( r * Mathf.Cos( a ), 0, r * Mathf.Sin( a ) );
	}
}
