using System;
using UnityEngine;

/// <summary>
/// The player's engine-side view.
/// </summary>
public class UPlayer : Game.PlayerPlatform
{
	public static class Anims
	{
		public static int os_throwIn;
	}

	public Vector3 facing { set { throw new NotImplementedException("#4"); } }

	public void AnimStrafe() { throw new NotImplementedException("#4"); }
}
