using UnityEngine;

namespace Game
{
	/// <summary>
	/// The messages that players, captains and the referee send each other.
	/// </summary>
	public static class Messages
	{
		public class BallHitYou : ProcMessage
		{
			public static readonly BallHitYou instance = new BallHitYou();
		}
		public class LosePossession : ProcMessage { }
		public class ReceivePass : ProcMessage { }
		public class KickedBall : ProcMessage { }
		public class ReleaseBall : ProcMessage { }
		public class Referee_Go : ProcMessage { }
		public class SlideTackled : ProcMessage { }
		public class KnockedYou : ProcMessage
		{
			public Player knocker;
		}
		public class Volley : ProcMessage { }
		public class Freeze : ProcMessage { }
		public class TacticEditor_SelectArea : ProcMessage { }
		public class ChaseBall : ProcMessage { }
		public class WillYouChaseBall : ProcMessage { }
		public class IAmChasingBall : ProcMessage { }
		public class StopChasingBall : ProcMessage { }
		public class StopARPA : ProcMessage { }
		public class EndJoystickControl : ProcMessage { }
		public class Player_GoToBaseState : ProcMessage { }
		public class Player_GoToBaseJoystickControl : ProcMessage { }
		public class Player_GoalScorer : ProcMessage { }
		public class Player_GoalLoss : ProcMessage { }
		public class Player_Celebrate : ProcMessage { }
		public class GameFlow_StartSetPlay : ProcMessage { }
		public class GameFlow_Stop : ProcMessage { }
		public class GameFlow_StopTactical : ProcMessage { }
		public class GameFlow_TakeSetGoalKick : ProcMessage { }
		public class GameFlow_DefendGoalKick : ProcMessage { }
		public class GameFlow_TakeKickOff : ProcMessage { }
		public class GameFlow_DefendKickOff : ProcMessage { }
		public class GameFlow_DefendCorner : ProcMessage { }
		public class GameFlow_SupportCorner : ProcMessage { }
		public class GameFlow_SupportThrowIn : ProcMessage { }
		public class GameFlow_DefendThrowIn : ProcMessage { }
		public class GameFlow_LineUp : ProcMessage { }
		public class GameFlow_LeavePitch : ProcMessage { }
		public class GameFlow_TacticalPositionInSetPlay : ProcMessage { }
		public class GameFlow_ReceiveBooking : ProcMessage { }
		public class GameFlow_DefendSetPlayKick : ProcMessage
		{
			public Bridge.SetPlayKicks kickType;
			public Vector3 kickPos;
		}
		public class GameFlow_SupportSetPlayKick : ProcMessage
		{
			public Bridge.SetPlayKicks kickType;
			public Vector3 kickPos;
		}
		public class GameFlow_TeleportToTacPosition : ProcMessage
		{
			/// <summary> True for the kick-off layout. </summary>
			public bool kickoffPos;
		}
		/// <summary> To the kick-off taker: _TakeKickOffOnGo_(receiver). </summary>
		public class GameFlow_KickOffTaker : ProcMessage
		{
			public Player receiver;
		}
		/// <summary> To the kick-off receiver: _WaitToReceiveKickOff_(kicker). </summary>
		public class GameFlow_KickOffReceiver : ProcMessage
		{
			public Player kicker;
		}
		/// <summary> To the thrower: _TakeThrowIn_(). </summary>
		public class GameFlow_TakeThrowIn : ProcMessage { }
		/// <summary> To the corner taker: _TakeCorner_(). </summary>
		public class GameFlow_TakeCorner : ProcMessage { }
		/// <summary> To the free-kick or penalty taker: _TakeSetPlayKick_(kickType, kickPos). </summary>
		public class GameFlow_TakeSetPlayKick : ProcMessage
		{
			public Bridge.SetPlayKicks kickType;
			public Vector3 kickPos;
		}
		/// <summary> To the defender leading a free-kick wall: _LeadWall_(kickPos, wallMembers). </summary>
		public class GameFlow_LeadWall : ProcMessage
		{
			public Vector3 kickPos;
			public System.Collections.Generic.List<Player> wallMembers;
		}
		/// <summary> To the other wall members: _JoinWall_(wallLeader, offset). </summary>
		public class GameFlow_JoinWall : ProcMessage
		{
			public Player wallLeader;
			public Vector3 offset;
		}
		/// <summary> To the team credited with an own goal: _OwnGoalCelebration_(). </summary>
		public class Player_OwnGoalCelebrate : ProcMessage { }
	}
}
