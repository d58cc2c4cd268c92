namespace Game
{
	/// <summary>
	/// The clock's engine-side settings.
	/// </summary>
	public class ClockPlatform
	{
		public bool pausedOnStart;
	}
}
