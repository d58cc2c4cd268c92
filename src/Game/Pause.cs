namespace Game
{
	/// <summary>
	/// pause stops the match's steps; runningPause is a pause under which the match screen keeps
	/// running.
	/// </summary>
	public static class Pause
	{
		public static bool pause { get; private set; }
		public static bool runningPause { get; private set; }

		public static void SetImmediate(bool on)
		{
			pause = on;
		}

		public static void SetRunningImmediate(bool on)
		{
			runningPause = on;
		}
	}
}
