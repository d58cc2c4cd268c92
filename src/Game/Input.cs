using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// A match controller: its sticks and the action checks that Captain and Player read, taken once
	/// a match step from an IController (none for a CPU team: nothing is pressed, the sticks stay at
	/// zero). The shoot button asks for one shot a press: CheckShoot takes it, on the press or later
	/// while the button is still held (the shot is then pending).
	/// </summary>
	public class Input
	{
		/// <summary> The match's inputs that have a controller, stepped first in each match step. </summary>
		public static List<Input> controllers = new List<Input>();

		const int historyLength = 8;

		public class Stick
		{
			public Vector3 dir;
			/// <summary> The last historyLength dirs, the newest last. </summary>
			public Queue<Vector3> history = new Queue<Vector3>();
		}

		public Stick[] stick = { new Stick(), new Stick() };
		IController _controller;

		int buttons, previous;
		bool shotTaken;

		public Input(IController controller)
		{
			foreach (Stick s in stick)
				for (int i = 0; i < historyLength; i++)
					s.history.Enqueue(Vector3.zero);
			this.controller = controller;
		}

		public IController controller
		{
			get { return _controller; }
			set
			{
				_controller = value;
				controllers.Remove(this);
				if (value != null)
					controllers.Add(this);
			}
		}

		public void StepUpdate()
		{
			previous = buttons;
			buttons = 0;
			Vector3 d = Vector3.zero;
			if (controller != null)
			{
				controller.StepUpdate();
				controller.RegisterState();
				foreach (InputActions a in Enum.GetValues(typeof(InputActions)))
					if (controller.GetButton(a))
						buttons |= 1 << (int)a;
				d = Vector3.ClampMagnitude(controller.GetStick(InputActions.Move), 1f);
			}
			stick[0].dir = d;
			stick[0].history.Enqueue(d);
			stick[0].history.Dequeue();
			if (!GetButton(InputActions.Shoot))
				shotTaken = false;
		}

		public bool GetButton(InputActions a) { return (buttons & 1 << (int)a) != 0; }
		/// <summary> True in the step in which the button went down. </summary>
		public bool CheckPressed(InputActions a) { return GetButton(a) && (previous & 1 << (int)a) == 0; }
		bool CheckReleased(InputActions a) { return !GetButton(a) && (previous & 1 << (int)a) != 0; }

		/// <summary>
		/// A shot along dir (the stick): the press's shot not yet taken, or with onRelease the shoot
		/// button going up.
		/// </summary>
		public bool CheckShoot(out Vector3 dir, bool onRelease = false)
		{
			dir = stick[0].dir;
			if (onRelease)
				return CheckReleased(InputActions.Shoot);
			if (!CheckShootPending())
				return false;
			shotTaken = true;
			return true;
		}

		public bool CheckShootPending() { return GetButton(InputActions.Shoot) && !shotTaken; }
		public bool CheckTrap() { return CheckPressed(InputActions.Trap); }
		/// <summary> The trap button is not held: a trap goes on only while the stick is left alone. </summary>
		public bool CheckTrapEnd() { return !GetButton(InputActions.Trap); }
		public bool CheckTrapOnTouch() { return GetButton(InputActions.Trap); }

		/// <summary> While trapping, a shoot press kicks the ball up: the stick's push, else -1. </summary>
		public float CheckKickFromTrap()
		{
			Vector3 d;
			return CheckShoot(out d) ? d.magnitude : -1f;
		}

		/// <summary> The press that takes an aimed set play. </summary>
		public bool CheckSetPlayExecute()
		{
			Vector3 d;
			return CheckPressed(InputActions.Shoot) && CheckShoot(out d);
		}

		public bool CheckPass() { return CheckPressed(InputActions.Pass); }

		public bool CheckDebugSequence()
		{
			return Array.TrueForAll(MenuInput.debugSequence, GetButton);
		}
	}
}
