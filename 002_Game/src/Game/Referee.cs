using System;
using UnityEngine;

namespace Game
{
	public class Referee : ProcThread
	{
		public static Referee _;
		public static Referee instance { get { return _; } }

		public class Touch
		{
			public Player player;
			public Vector3 pos;
			public float time;
		}

		public Vector3 setPlayBallPosition;
		public Player lastTouch;
		public float lastTouchTime;
		public Touch lastDeliberateTouch = new Touch();
		public int scoreHome, scoreAway;
		public Captain.Side lastGoalSide;
		public bool celebrations;
		public bool penaltyShootout;
		public bool matchOver;
		public int penaltiesHome, penaltiesAway, penaltiesAttemptsHome, penaltiesAttemptsAway;

		public void StepUpdate() { throw new NotImplementedException("#5"); }
		public void SetLastTouch(Player p, bool deliberate = false, bool b = false) { throw new NotImplementedException("#5"); }
		public bool MyTeamHasLastTouch(Player p) { throw new NotImplementedException("#5"); }
		public void InformOfShot() { throw new NotImplementedException("#5"); }
		public void InformOfAftertouchEnd() { throw new NotImplementedException("#5"); }
	}
}
