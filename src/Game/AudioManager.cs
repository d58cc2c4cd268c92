namespace Game
{
	/// <summary>
	/// The match sounds. A console run plays none: it counts them and keeps the last kick's volume.
	/// </summary>
	public class AudioManager
	{
		public static AudioManager _;
		public static AudioManager instance { get { return _; } }

		public int kicks, taps;
		public float lastKickVolume;

		public void KickBallShoot(float volume)
		{
			kicks++;
			lastKickVolume = volume;
		}

		public void BallTap()
		{
			taps++;
		}
	}
}
