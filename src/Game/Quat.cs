/*
 * Wraps a Unity rotation built from a facing and up direction, applied to vectors by
 * multiplication.
 */
using UnityEngine;

namespace Game
{
	public struct Quat
	{
		Quaternion q;

		public static Quat LookAt(Vector3 forward, Vector3 up)
		{
			return new Quat { q = Quaternion.LookRotation(forward, up) };
		}

		public static Vec3 operator *(Quat a, Vector3 v)
		{
			return a.q * v;
		}
	}
}
