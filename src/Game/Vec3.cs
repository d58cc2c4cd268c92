using UnityEngine;

namespace Game
{
	/// <summary>
	/// A plain vector that converts both ways with Vector3.
	/// </summary>
	public struct Vec3
	{
		public float x, y, z;

		public Vec3(float x, float y, float z)
		{
			this.x = x; this.y = y; this.z = z;
		}

		public Vector3 vec3 { get { return new Vector3(x, y, z); } }

		public static implicit operator Vector3(Vec3 v) { return v.vec3; }
		public static implicit operator Vec3(Vector3 v) { return new Vec3(v.x, v.y, v.z); }
	}
}
