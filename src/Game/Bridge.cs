/*
 * Names kinds of set-play kick; CornerKick and Penalty are aliases.
 */
namespace Game
{
	public static class Bridge
	{
		public enum SetPlayKicks
		{
			GoalKick,
			FreeKick,
			Corner,
			CornerKick = Corner,
			PenaltyKick,
			Penalty = PenaltyKick,
			PenaltyShootoutKick,
		}
	}
}
