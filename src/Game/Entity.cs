using System;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// A match object that runs procs and has a place on the pitch. netMask names the parts of its
	/// state that are synchronised and recorded.
	/// </summary>
	public class Entity : ProcThread, IRecordable
	{
		/// <summary>
		/// The parts of an entity's state that its netMask names: pos, facing, and vel for posFromVel.
		/// </summary>
		public class State : FrameStateRecord
		{
			public Vector3 pos, facing, vel;

			public State(IRecordable target) : base(target) { }
		}

		[Flags]
		public enum NetMask
		{
			pos = 1,
			facing = 2,
			posFromVel = 4,
		}

		public virtual Vector3 pos { get; set; }
		public virtual Vector3 posND { get { return pos; } }
		public virtual Vector3 vel { get; set; }
		public virtual Vector3 facing { get; set; }
		public virtual NetMask netMask { get { return NetMask.pos; } }

		public virtual FrameStateRecord SaveState()
		{
			State s = new State(this);
			if ((netMask & NetMask.pos) != 0)
				s.pos = pos;
			if ((netMask & NetMask.facing) != 0)
				s.facing = facing;
			if ((netMask & NetMask.posFromVel) != 0)
				s.vel = vel;
			return s;
		}

		public virtual void RestoreState(FrameStateRecord record, float time, float speed)
		{
			State s = (State)record;
			if ((netMask & NetMask.pos) != 0)
				pos = s.pos;
			if ((netMask & NetMask.facing) != 0)
				facing = s.facing;
			if ((netMask & NetMask.posFromVel) != 0)
				vel = s.vel;
		}

		public virtual void OnReplayStart() { }
		public virtual void OnReplayEnd() { }
	}
}
