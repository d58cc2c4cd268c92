using System;
using System.Collections;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// What the simulation needs of a player's engine side: its spot and view position, and the
	/// animation state that Player drives every step.
	/// </summary>
	public abstract class PlayerPlatform : MonoBehaviour
	{
		public int spot;

		public virtual Vector3 posND { get { throw new NotImplementedException("#4"); } }
		public virtual float currentAnimSpeed { get { throw new NotImplementedException("#4"); } set { throw new NotImplementedException("#4"); } }
		public virtual float currentAnimTime { get { throw new NotImplementedException("#4"); } set { throw new NotImplementedException("#4"); } }
		public virtual float currentAnimLength { get { throw new NotImplementedException("#4"); } }
		public virtual bool isAnimHeld { get { throw new NotImplementedException("#4"); } }
		public virtual bool isAnimOneShot { get { throw new NotImplementedException("#4"); } }
		public virtual bool isAnimCalibrated { get { throw new NotImplementedException("#4"); } }

		public virtual IEnumerable GetStartingProc(Player p) { throw new NotImplementedException("#4"); }
		public virtual void LogDebugMessage(string s) { throw new NotImplementedException("#4"); }
		public virtual Vector3 GetCalibratedAnimOffset() { throw new NotImplementedException("#4"); }
		public virtual Vector3 GetBallHeldCalibratedOffset() { throw new NotImplementedException("#4"); }
		public virtual void ShiftVisualPosition(Vector3 d) { throw new NotImplementedException("#4"); }
		public virtual void HoldOneShotAnim(bool hold) { throw new NotImplementedException("#4"); }
		public virtual void PlayOneShotCPAnim(int animIndex) { throw new NotImplementedException("#4"); }
		public virtual void SetARPAFeedback(bool on) { throw new NotImplementedException("#6"); }

		public virtual void AnimNormal() { throw new NotImplementedException("#4"); }
		public virtual void AnimKeeperGuard() { throw new NotImplementedException("#4"); }
		public virtual void AnimStrafeWithBall() { throw new NotImplementedException("#4"); }
		public virtual void AnimWaitAirBall() { throw new NotImplementedException("#4"); }
		public virtual void AnimGoalKick() { throw new NotImplementedException("#4"); }
		public virtual void AnimKick() { throw new NotImplementedException("#4"); }
		public virtual void AnimHeader() { throw new NotImplementedException("#4"); }
		public virtual void AnimCelebration_SomersaultFlip() { throw new NotImplementedException("#4"); }
		public virtual void AnimCelebration_FistPump() { throw new NotImplementedException("#4"); }
		public virtual void AnimCelebration_WalkOfShame() { throw new NotImplementedException("#4"); }
		public virtual void AnimThriller_part_4() { throw new NotImplementedException("#4"); }
	}
}
