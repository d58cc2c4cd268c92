namespace Game
{
	/// <summary>
	/// A player's skill values. The error values are the k of Platform.RandNorm: the larger, the
	/// more accurate.
	/// </summary>
	public class PlayerAttributes
	{
		public float chaseReactionTime = 0.2f;
		public float keeperChaseDownBallInterceptUpdateProbability = 0.1f;
		public float keeperPenaltyStrafeSolutionSpeedFactor = 0.8f;
		public float keeperStrafeSolutionSpeedFactor = 0.6f;
		public float passingDirectionalError = 8f;
		public float passingStrengthError = 8f;
		public float passingTime = 0.4f;
		public float shootingDirectionalErrorXZ = 6f;
		public float shootingDirectionalErrorY = 4f;
	}
}
