using System;
using UnityEngine;

/// <summary>
/// A match controller on this machine's gamepad. Each step it takes the engine's Input into an
/// InputState: the buttons by UInput's names, and the stick from the axes "P" + n + "_MoveX" (x)
/// and "P" + n + "_MoveY" (z), n as in UInput. RegisterState hands the state to channel when one
/// is set (netplay sends it from there).
/// </summary>
public class LocalController : IController
{
	public readonly InputSource source;
	public InputState state;
	public TurnBasedInputChannel channel;

	public LocalController(InputSource source)
	{
		this.source = source;
	}

	string Name(string control)
	{
		return "P" + ((int)source + 1) + "_" + control;
	}

	public void StepUpdate()
	{
		state.Buttons = 0;
		foreach (InputActions a in Enum.GetValues(typeof(InputActions)))
			if (Input.GetButton(Name(a.ToString())))
				state.Buttons |= 1 << (int)a;
		state.AxisX = Input.GetAxis(Name("MoveX"));
		state.AxisY = Input.GetAxis(Name("MoveY"));
	}

	public void RegisterState()
	{
		if (channel != null)
			channel.RegisterInput(state);
	}

	public bool GetButton(InputActions index)
	{
		return (state.Buttons & 1 << (int)index) != 0;
	}

	public Vector3 GetStick(InputActions index)
	{
		return new Vector3(state.AxisX, 0, state.AxisY);
	}
}
