namespace Game
{
	/// <summary>
	/// The match's step counter. skipUpdate marks steps whose visuals must not update.
	/// </summary>
	public static class Frame
	{
		public static int frameCount;
		public static bool skipUpdate;
		public static float currentPlaySpeed = 1f;
	}
}
