using System;
using UnityEngine;

namespace Game
{
	public class Master
	{
		public static Master _;
		public static Master instance { get { return _; } }

		public Player currentPossessor { get; private set; }

		public void SetPossessor(Player p, bool a, bool b) { throw new NotImplementedException("#3"); }
		public void ClearPossessor(Player p) { throw new NotImplementedException("#3"); }
		public void ClearAnyPossessorAndNotify() { throw new NotImplementedException("#3"); }
		public static bool WithinPitchBounds(Vector3 p, float margin = 0) { throw new NotImplementedException("#3"); }
		public static bool WithinPenaltyArea(Vector3 p, bool top) { throw new NotImplementedException("#3"); }
	}
}
