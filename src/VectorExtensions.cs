using UnityEngine;

/// <summary>
/// Quantising and plane helpers. A unit angle is a heading in the XZ plane measured from +Z
/// towards +X, where 1 is 180 degrees.
/// </summary>
public static class VectorExtensions {
	/// <summary> Rounds to the nearest 1 / scale. </summary>
	public static float Round( this float v, float scale ) {
		return Mathf.Round( v * scale ) / scale;
	}

	public static Vector3 Round( this Vector3 v, float scale ) {
		return new Vector3( v.x.Round( scale ), v.y.Round( scale ), v.z.Round( scale ) );
	}

	public static void RoundInPlace( ref this Vector3 v, float scale ) {
		v = v.Round( scale );
	}

	public static float UnitAngle( this Vector3 v ) {
		return Mathf.Atan2( v.x, v.z ) / Mathf.PI;
	}

	public static Vector3 ZeroY( this Vector3 v ) {
		return new Vector3( v.x, 0, v.z );
	}

	/// <summary> The vector turned 90 degrees about Y, from +Z towards +X. </summary>
	public static Vector3 Rot90( this Vector3 v ) {
		return new Vector3( v.z, v.y, -v.x );
	}
}
