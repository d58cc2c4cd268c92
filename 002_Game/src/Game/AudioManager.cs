using System;

namespace Game
{
	public class AudioManager
	{
		public static AudioManager _;
		public static AudioManager instance { get { return _; } }

		public void KickBallShoot(float volume) { throw new NotImplementedException("#4"); }
		public void BallTap() { throw new NotImplementedException("#4"); }
	}
}
