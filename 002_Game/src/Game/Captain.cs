using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class Captain : ProcThread
	{
		public static Captain home, away;

		public enum Side { Home, Away }

		public Side side;
		public Captain other;
		public List<Player> team = new List<Player>();
		public bool isHuman;
		public bool noPlayers;
		public bool playUpwards;
		public bool passInProgress;
		public bool requestFriendlyStatus;
		public Vector3 targetGoalPosition;
		public Vector3 goalPosition;
		public Vector3 tacticalPositionOffset { get; set; }
		public Tactic tactic;
		public Input input;

		public AIDecision lastAIDecision;
		public AIDecision finalAIDecision;
		public float lastAIDecisionTime;
		public int lastAIDecisionFrame;

		public Player joyPlayer;
		public bool joyLocked;
		public bool arpaActive;
		public float bestInterceptTime;

		public Captain(Side side, bool isHuman, bool playUpwards)
		{
			this.side = side;
			this.isHuman = isHuman;
			this.playUpwards = playUpwards;
		}

		public void StepUpdate() { throw new NotImplementedException("#4"); }
		public Player GetNextPlayer(Player p) { throw new NotImplementedException("#4"); }
		public Vector3 GetTacticalPosition(Player p) { throw new NotImplementedException("#4"); }
		public Vector3 GetTacticalPosition_KickOff(Player p) { throw new NotImplementedException("#4"); }
		public Vector3 GetTacticalPosition_GoalKick(Player p) { throw new NotImplementedException("#4"); }
		public void AddChaser(Player p) { throw new NotImplementedException("#4"); }
		public void RemoveChaser(Player p) { throw new NotImplementedException("#4"); }
		public Player GetNonChaserByInterceptRank(int rank, bool b) { throw new NotImplementedException("#4"); }
		public bool ARPAActive(Player p) { throw new NotImplementedException("#6"); }
		public void SetJoyPlayer(Player p, bool b) { throw new NotImplementedException("#6"); }
		public void ClearJoyPlayer(Player p, bool b) { throw new NotImplementedException("#6"); }
		public void ClearJoyPlayer(bool b) { throw new NotImplementedException("#6"); }
	}
}
