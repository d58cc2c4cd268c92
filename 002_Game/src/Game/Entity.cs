using System;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// A match object that runs procs and has a place on the pitch. netMask names the parts of its
	/// state that are synchronised and recorded.
	/// </summary>
	public class Entity : ProcThread
	{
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
	}
}
