using System;
using System.Collections;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// What the simulation needs of a player's engine side: its spot and view position, and the
	/// animation state that Player drives every step. The clips are UAnimData's: a one-shot moves the
	/// player and the ball by the clip's root and ball motion, turned to the player's facing.
	/// </summary>
	public abstract class PlayerPlatform : MonoBehaviour
	{
		public int spot;

		protected Vector3 faceDir = Vector3.forward;
		protected Vector3 visualShift;
		int anim = UPlayer.Anims.normal;
		bool oneShot, held;

		public virtual Vector3 posND { get { return transform.position; } }
		public virtual float currentAnimSpeed { get; set; }
		public virtual float currentAnimTime { get; set; }
		public virtual float currentAnimLength { get { return UAnimData.mDB.anims[anim].clipLength; } }
		public virtual bool isAnimHeld { get { return oneShot && held; } }
		public virtual bool isAnimOneShot { get { return oneShot; } }
		public virtual bool isAnimCalibrated { get { return oneShot && UAnimData.mDB.anims[anim].rootMotion.Length > 0; } }
		/// <summary> Whether the ARPA marker shows on this player. </summary>
		public bool arpaFeedback { get; private set; }

		public virtual IEnumerable GetStartingProc(Player p) { return null; }
		public virtual void LogDebugMessage(string s) { Debug.Log(name + ": " + s); }

		public virtual Vector3 GetCalibratedAnimOffset() { return oneShot ? Sample(UAnimData.mDB.anims[anim].rootMotion) : Vector3.zero; }
		public virtual Vector3 GetBallHeldCalibratedOffset() { return Sample(UAnimData.mDB.anims[anim].ballMotion); }

		/// <summary>
		/// The clip's motion at the current time, between its samples, turned to the facing.
		/// </summary>
		Vector3 Sample(Vector3[] m)
		{
			if (m.Length == 0)
				return Vector3.zero;
			float f = Mathf.Clamp01(currentAnimTime / currentAnimLength) * (m.Length - 1);
			int i = Mathf.Min((int)f, m.Length - 2);
			return Quaternion.LookRotation(faceDir, Vector3.up) * Vector3.Lerp(m[i], m[i + 1], f - i);
		}

		/// <summary>
		/// The simulation moved by d while the view should stay: the view keeps -d, which fades.
		/// </summary>
		public virtual void ShiftVisualPosition(Vector3 d) { visualShift -= d; }
		public virtual void HoldOneShotAnim(bool hold) { held = hold; }
		public virtual void SetARPAFeedback(bool on) { arpaFeedback = on; }

		public virtual void PlayOneShotCPAnim(int animIndex)
		{
			anim = animIndex;
			oneShot = true;
			held = false;
			currentAnimTime = 0;
		}

		/// <summary>
		/// Plays a looping clip; it ends any one-shot, and keeps the time when the clip plays already.
		/// </summary>
		protected void Play(int index)
		{
			if (anim == index && !oneShot)
				return;
			anim = index;
			oneShot = held = false;
			currentAnimTime = 0;
		}

		public virtual void AnimNormal() { Play(UPlayer.Anims.normal); }
		public virtual void AnimKeeperGuard() { Play(UPlayer.Anims.keeperGuard); }
		public virtual void AnimStrafeWithBall() { Play(UPlayer.Anims.strafeWithBall); }
		public virtual void AnimWaitAirBall() { Play(UPlayer.Anims.waitAirBall); }
		public virtual void AnimGoalKick() { Play(UPlayer.Anims.goalKick); }
		public virtual void AnimKick() { Play(UPlayer.Anims.kick); }
		public virtual void AnimHeader() { Play(UPlayer.Anims.header); }
		public virtual void AnimCelebration_SomersaultFlip() { Play(UPlayer.Anims.somersaultFlip); }
		public virtual void AnimCelebration_FistPump() { Play(UPlayer.Anims.fistPump); }
		public virtual void AnimCelebration_WalkOfShame() { Play(UPlayer.Anims.walkOfShame); }
		public virtual void AnimThriller_part_4() { Play(UPlayer.Anims.thriller4); }
	}
}
