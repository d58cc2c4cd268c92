using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// A match controller: its sticks and the action checks that Captain and Player read.
	/// </summary>
	public class Input
	{
		public static List<Input> controllers = new List<Input>();

		public class Stick
		{
			public Vector3 dir;
			public Queue<Vector3> history = new Queue<Vector3>();
		}

		public Stick[] stick = { new Stick(), new Stick() };

		public bool CheckShoot(out Vector3 dir, bool onRelease = false) { throw new NotImplementedException("#6"); }
		public bool CheckShootPending() { throw new NotImplementedException("#6"); }
		public bool CheckTrap() { throw new NotImplementedException("#6"); }
		public bool CheckTrapEnd() { throw new NotImplementedException("#6"); }
		public bool CheckTrapOnTouch() { throw new NotImplementedException("#6"); }
		public float CheckKickFromTrap() { throw new NotImplementedException("#6"); }
		public bool CheckSetPlayExecute() { throw new NotImplementedException("#6"); }
		public bool CheckDebugSequence() { throw new NotImplementedException("#6"); }
	}
}
