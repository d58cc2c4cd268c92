using System;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// The ball's engine side: its view and the feedback for kicks and taps.
	/// </summary>
	public abstract class BallPlatform : MonoBehaviour
	{
		public abstract void ShootFeedback(Vector3 d);
		public abstract void TapFeedback();
	}
}
