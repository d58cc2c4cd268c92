using UnityEngine;

namespace Game
{
	/// <summary>
	/// Line tests in the XZ plane; lines are a point and a direction.
	/// </summary>
	public static class Intersects
	{
		/// <summary>
		/// The parameters {t0, t1} at which p0 + d0 t0 meets p1 + d1 t1; both NaN for parallel lines.
		/// </summary>
		public static float[] LineIntersectTs(Vector3 p0, Vector3 d0, Vector3 p1, Vector3 d1)
		{
			float den = Vector3x.CrossY(d0, d1);
			if (Mathf.Abs(den) < 1e-9f)
				return new float[] { float.NaN, float.NaN };
			Vector3 w = p1 - p0;
			return new float[] { Vector3x.CrossY(w, d1) / den, Vector3x.CrossY(w, d0) / den };
		}

		/// <summary>
		/// The point where the two lines meet, on line 0; NaN in every coordinate for parallel lines.
		/// </summary>
		public static Vector3 LineLineIntersect(Vector3 p0, Vector3 d0, Vector3 p1, Vector3 d1)
		{
			float t = LineIntersectTs(p0, d0, p1, d1)[0];
			return float.IsNaN(t) ? new Vector3(float.NaN, float.NaN, float.NaN) : p0 + d0 * t;
		}

		/// <summary>
		/// The parameter along a → b (0 at a, 1 at b) of the point nearest p.
		/// </summary>
		public static float ClosestPointToLineXZT(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 d = (b - a).ZeroY();
			float dd = Vector3.Dot(d, d);
			return dd < 1e-12f ? 0f : Vector3.Dot((p - a).ZeroY(), d) / dd;
		}
	}
}
