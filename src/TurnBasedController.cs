/*
 * Abstract controller that answers input queries from the player's current InputState; its step
 * hooks do nothing unless overridden.
 */
using UnityEngine;



public abstract class TurnBasedController : IController
{
    

    protected readonly ITurnBasedPlayer<InputState> _player;

    protected TurnBasedController (ITurnBasedPlayer<InputState> player)
    {
        _player = player;
    }

    public virtual void StepUpdate()
    {
    }

    public virtual void RegisterState()
    {
    }

    public bool GetButton (InputActions index)
    {
		// Each action is one bit of Buttons at its enum value; value 3 tests bit 8.
		return ( _player.CurrentInput.Buttons & (1<<(int)index)) != 0;
    }
    public Vector3 GetStick(InputActions index)
    {
        // The index is not used: every call maps AxisX to x and AxisY to z, with y at 0.
        var inputState = _player.CurrentInput;
        return new Vector3 (inputState.AxisX, 0, inputState.AxisY);
    }

}
