using System;
using UnityEngine;

/// <summary>
/// The player's engine-side view: each frame its transform follows the player's position (with the
/// fading visual shift) and turns to its facing.
/// </summary>
public class UPlayer : Game.PlayerPlatform
{
	/// <summary>
	/// The clips' indices in UAnimData.mDB, found by name.
	/// </summary>
	public static class Anims
	{
		public static readonly int normal = Find("normal"), strafe = Find("strafe"), keeperGuard = Find("keeperGuard"),
			strafeWithBall = Find("strafeWithBall"), waitAirBall = Find("waitAirBall"), goalKick = Find("goalKick"),
			kick = Find("kick"), header = Find("header"), somersaultFlip = Find("celebration_SomersaultFlip"),
			fistPump = Find("celebration_FistPump"), walkOfShame = Find("celebration_WalkOfShame"),
			thriller4 = Find("thriller_part_4"), os_throwIn = Find("os_throwIn");

		static int Find(string name)
		{
			int i = UAnimData.mDB.anims.FindIndex(a => a.name == name);
			if (i < 0)
				throw new Exception("no animation " + name);
			return i;
		}
	}

	Game.Player player;

	public Vector3 facing { set { if (value.sqrMagnitude > 0) faceDir = value; } }

	public void AnimStrafe() { Play(Anims.strafe); }

	void Update()
	{
		if (player == null)
			foreach (Game.Captain c in new[] { Game.Captain.home, Game.Captain.away })
				if (c != null)
					player = c.team.Find(p => p.playerPlatform == this) ?? player;
		if (player == null)
			return;
		transform.position = player.pos + visualShift;
		transform.rotation = Quaternion.LookRotation(faceDir, Vector3.up);
		visualShift *= 0.9f;
	}
}
