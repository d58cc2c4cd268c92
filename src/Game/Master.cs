using System;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// The one record of which player has the ball, and the pitch and penalty-area tests.
	/// </summary>
	public class Master
	{
		public static Master _;
		public static Master instance { get { return _; } }

		public Player currentPossessor { get; private set; }

		/// <summary>
		/// notify: the previous possessor, if another, gets LosePossession (a pass gives false: the
		/// passer has cleared itself and tells itself). replace: take the ball from a possessor.
		/// </summary>
		public void SetPossessor(Player p, bool notify, bool replace)
		{
			Player old = currentPossessor;
			if (old != null && !replace)
				return;
			currentPossessor = p;
			if (notify && old != null && old != p)
				old.SendMessage(old, new Messages.LosePossession());
		}

		public void ClearPossessor(Player p)
		{
			if (currentPossessor == p)
				currentPossessor = null;
		}

		public void ClearAnyPossessorAndNotify()
		{
			Player old = currentPossessor;
			currentPossessor = null;
			if (old != null)
				old.SendMessage(old, new Messages.LosePossession());
		}

		public static bool WithinPitchBounds(Vector3 p, float margin = 0)
		{
			return Mathf.Abs(p.x) <= Tunables.pitchWidth + margin && Mathf.Abs(p.z) <= Tunables.pitchLength + margin;
		}

		/// <summary> top: the area at the +z end. </summary>
		public static bool WithinPenaltyArea(Vector3 p, bool top)
		{
			float z = top ? p.z : -p.z;
			return Mathf.Abs(p.x) <= Tunables.penaltyAreaHalfWidth && z >= Tunables.pitchLength - Tunables.penaltyAreaLength && z <= Tunables.pitchLength;
		}
	}
}
