using UnityEngine;

public static class Vector3x {
	public static readonly Vector3 X = new Vector3( 1, 0, 0 );
	public static readonly Vector3 Y = new Vector3( 0, 1, 0 );
	public static readonly Vector3 Z = new Vector3( 0, 0, 1 );

	public static float DistanceZeroY( Vector3 a, Vector3 b ) {
		return ( a - b ).ZeroY().magnitude;
	}

	/// <summary> The y of Vector3.Cross( a, b ). </summary>
	public static float CrossY( Vector3 a, Vector3 b ) {
		return a.z * b.x - a.x * b.z;
	}

	/// <summary> The unit vector of a unit angle (see VectorExtensions.UnitAngle). </summary>
	public static Vector3 FromUnitAngle( float u ) {
		return new Vector3( Mathf.Sin( u * Mathf.PI ), 0, Mathf.Cos( u * Mathf.PI ) );
	}
}
