/*
 * One match input source, polled each step for buttons and stick.
 */
using UnityEngine;

public interface IController
{
    void StepUpdate();
    void RegisterState();
    bool GetButton(InputActions index);
    Vector3 GetStick(InputActions index);
}
