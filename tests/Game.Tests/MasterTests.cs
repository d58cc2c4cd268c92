/*
 * Checks Master's possession hand-over and its pitch and penalty-area bounds on objects built by
 * hand, without a scene. Each player runs on a Listener platform whose starting proc logs "lost"
 * and its spot when a LosePossession message arrives, so the shared log shows which old owner was
 * told and in what order. Messages only reach these handlers when ProcExec runs a player's procs.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using UnityEngine;
using Xunit;

public class MasterTests
{
	// A player platform whose starting proc only records the LosePossession messages it gets.
	class Listener : PlayerPlatform
	{
		/// <summary>
		/// One list shared by every listener, set by the test, so the order of entries follows the
		/// order of ProcExec calls.
		/// </summary>
		public List<string> log;
		public override IEnumerable GetStartingProc(Player p) { return Listen(p); }

		IEnumerable Listen(Player p)
		{
			// The handler returns true to consume the message; the initialised barrier and
			// _DoNothing_ keep the proc alive so it can go on receiving.
			p.On(typeof(Game.Messages.LosePossession), m => { log.Add("lost " + spot); return true; });
			yield return ProcThread.initialised;
			yield return p._DoNothing_();
		}
	}

	[Fact]
	public void PossessionIsHandedOverAndTheOldOwnerIsTold()
	{
		var log = new List<string>();
		var captain = new Captain(Captain.Side.Home, false, true);
		var players = new Player[2];
		for (int i = 0; i < 2; i++)
		{
			var platform = new GameObject("p" + i).AddComponent<Listener>();
			// Spots are 1 and 2, so "lost 1" comes from a and "lost 2" from b.
			platform.spot = i + 1;
			platform.log = log;
			players[i] = new Player(platform, captain, PlayerData.GetDefaultRandomData(i));
		}
		var a = players[0];
		var b = players[1];
		var master = Master._ = new Master();

		master.SetPossessor(a, false, true);
		// Clearing b while a holds the ball changes nothing.
		master.ClearPossessor(b);
		Assert.Same(a, master.currentPossessor);

		// A pass: the passer clears itself and the receiver is given the ball without a message.
		master.ClearPossessor(a);
		Assert.Null(master.currentPossessor);
		master.SetPossessor(b, false, true);
		// With its flags as (true, false) this call leaves the ball with b; the (true, true) call
		// below takes it and tells b.
		master.SetPossessor(a, true, false);
		Assert.Same(b, master.currentPossessor);

		// A steal tells the old owner.
		master.SetPossessor(a, true, true);
		a.ProcExec();
		b.ProcExec();
		Assert.Equal(new[] { "lost 2" }, log);

		master.ClearAnyPossessorAndNotify();
		Assert.Null(master.currentPossessor);
		a.ProcExec();
		b.ProcExec();
		Assert.Equal(new[] { "lost 2", "lost 1" }, log);
	}

	[Fact]
	public void PitchAndPenaltyAreaBounds()
	{
		// A point exactly on the corner counts as inside; 0.5 beyond the side line is outside
		// unless a margin of 1 is given.
		Assert.True(Master.WithinPitchBounds(new Vector3(Tunables.pitchWidth, 0, -Tunables.pitchLength)));
		Assert.False(Master.WithinPitchBounds(new Vector3(Tunables.pitchWidth + 0.5f, 0, 0)));
		Assert.True(Master.WithinPitchBounds(new Vector3(Tunables.pitchWidth + 0.5f, 0, 0), 1));
		// The bool picks the end: true for the area at positive z, false for the one at negative
		// z; z = 30 is short of the area.
		Assert.True(Master.WithinPenaltyArea(new Vector3(10, 0, 45), true));
		Assert.False(Master.WithinPenaltyArea(new Vector3(10, 0, 45), false));
		Assert.True(Master.WithinPenaltyArea(new Vector3(-10, 0, -45), false));
		Assert.False(Master.WithinPenaltyArea(new Vector3(0, 0, 30), true));
	}
}
