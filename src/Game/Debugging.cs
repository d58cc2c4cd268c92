using UnityEngine;

namespace Game
{
	/// <summary>
	/// DAFy and DAFn are fixed switches that mark code paths: DAFy is always on, DAFn always off.
	/// </summary>
	public static class Debugging
	{
		public static bool DAFy() { return true; }
		public static bool DAFn() { return false; }

		public static void Log(string s)
		{
			Debug.Log(s);
		}
	}
}
