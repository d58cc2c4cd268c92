using UnityEngine;

namespace Game
{
	/// <summary>
	/// What the AI solver last decided for a team. A value type, so that a copy is a snapshot.
	/// </summary>
	public struct AIDecision
	{
		public Player.Action decision;
		public Player aiOwner;
		public float aiDecisionTime;
		public int aiDecisionFrame;
		public float aiDribbleSpeed;
		public Vector3 aiPassPoint;
		public Player aiPassReceiver;
		public float aiPassTime;
		public float aiPassStart;
	}
}
