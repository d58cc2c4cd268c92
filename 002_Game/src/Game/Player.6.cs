using System;
using System.Collections;
using UnityEngine;

namespace Game
{
	public partial class Player : Entity
	{
		public IEnumerable _Base_() { throw new NotImplementedException("#4"); }
		public IEnumerable _Stop_(float time = -1f) { throw new NotImplementedException("#4"); }
		public IEnumerable _KeeperStop_() { throw new NotImplementedException("#4"); }
		public IEnumerable _KeeperChaseBall2_() { throw new NotImplementedException("#4"); }
		public IEnumerable _KeeperReceivePass_() { throw new NotImplementedException("#4"); }
		public IEnumerable _DefendCorner_() { throw new NotImplementedException("#4"); }
		public IEnumerable _SupportCorner_() { throw new NotImplementedException("#4"); }
		public IEnumerable _DefendGoalKick_() { throw new NotImplementedException("#4"); }
		public IEnumerable _TakeGoalKick_() { throw new NotImplementedException("#4"); }
		public IEnumerable _StayAtTacticalPosition_() { throw new NotImplementedException("#4"); }
		public IEnumerable _TeleportToTacPosition_(bool kickoffPos) { throw new NotImplementedException("#4"); }
		public IEnumerable _LostPossesionWait_() { throw new NotImplementedException("#4"); }
		public IEnumerable _Freeze_() { throw new NotImplementedException("#4"); }
		public IEnumerable _LineUp_() { throw new NotImplementedException("#4"); }
		public IEnumerable _LeavePitch_() { throw new NotImplementedException("#4"); }
		public IEnumerable _Header_(bool b) { throw new NotImplementedException("#4"); }
		public IEnumerable _Slide_(bool b) { throw new NotImplementedException("#4"); }
		public IEnumerable _Steal_(bool b) { throw new NotImplementedException("#4"); }
		public IEnumerable _TakeThrowIn_Prep_() { throw new NotImplementedException("#4"); }
		public IEnumerable _WaitTillBallHeld_() { throw new NotImplementedException("#4"); }
		public IEnumerable _WaitTillBallReleased_() { throw new NotImplementedException("#4"); }
		public IEnumerable _WaitForAnimation_() { throw new NotImplementedException("#4"); }
		public IEnumerable _WaitForPassFrom_(Player kicker) { throw new NotImplementedException("#4"); }
		public IEnumerable _ReceiveBooking_() { throw new NotImplementedException("#5"); }
		public IEnumerable _JoystickControl_(bool b) { throw new NotImplementedException("#6"); }
		public IEnumerable _JoystickControlSetPlayTaker_(Bridge.SetPlayKicks kick) { throw new NotImplementedException("#6"); }

		void BallDeflectHandler() { throw new NotImplementedException("#4"); }
		void BallDeflectHandlerIgnore() { throw new NotImplementedException("#4"); }
		bool CollisionResponseWithPossessor() { throw new NotImplementedException("#4"); }
		public Vector3 DeflectBall(Vector3 dir, float factor) { throw new NotImplementedException("#4"); }
		float FlipSignedAngleAboutY(float angle) { throw new NotImplementedException("#4"); }
		void ShowAimMarker() { throw new NotImplementedException("#6"); }
		void HideAimMarker() { throw new NotImplementedException("#6"); }
	}
}
