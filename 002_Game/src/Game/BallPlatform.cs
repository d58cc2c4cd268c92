using System;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// The ball's engine side: its view and the feedback for kicks and taps.
	/// </summary>
	public abstract class BallPlatform : MonoBehaviour
	{
		public virtual void ShootFeedback(Vector3 d) { throw new NotImplementedException("#3"); }
		public virtual void TapFeedback() { throw new NotImplementedException("#3"); }
	}
}
