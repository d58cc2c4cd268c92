using UnityEngine;

namespace Game
{
	public static class MathsX
	{
		/// <summary>
		/// Wraps a unit angle into [-1, 1).
		/// </summary>
		public static float UnitAngleReset(float a)
		{
			a = (a + 1f) % 2f;
			if (a < 0) a += 2f;
			return a - 1f;
		}

		/// <summary>
		/// The first time at which an interceptor running at speed meets a target at relPos (from
		/// the interceptor) moving at targetVel, in the XZ plane. offset is the meeting point from
		/// the interceptor. Returns -1, with offset zero, when it can never meet it.
		/// </summary>
		public static float LinearInterceptXZ(out Vector3 offset, float speed, Vector3 relPos, Vector3 targetVel)
		{
			Vector3 p = relPos.ZeroY();
			Vector3 v = targetVel.ZeroY();
			float a = Vector3.Dot(v, v) - speed * speed;
			float b = 2f * Vector3.Dot(p, v);
			float c = Vector3.Dot(p, p);
			float t = -1f;
			if (Mathf.Abs(a) < 1e-6f)
			{
				if (b < 0) t = -c / b;
			}
			else
			{
				float disc = b * b - 4f * a * c;
				if (disc >= 0)
				{
					float s = Mathf.Sqrt(disc);
					float t1 = (-b - s) / (2f * a);
					float t2 = (-b + s) / (2f * a);
					if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
					t = t1 >= 0 ? t1 : t2;
				}
			}
			if (t < 0)
			{
				offset = Vector3.zero;
				return -1f;
			}
			offset = p + v * t;
			return t;
		}
	}
}
