using UnityEngine;

public class DebugActionHandler : MonoBehaviour
{
	/// <summary>
	/// Shared by every input checked this frame.
	/// </summary>
	bool			justSwitched;
	
	public void Update ()
	{
		if (MenuMaster._ != null) {
			foreach (MenuInput input in UInput._.menuInputs) {
				CheckAndPerform(input != null && input.CheckDebugSequence());
			}
		} else if (Global._ != null) {
			for (int i = 0; i < Game.Input.controllers.Count; i ++) {
				Game.Input input = Game.Input.controllers[i];
				CheckAndPerform(input != null && input.CheckDebugSequence());
			}
		}
	}
	
	void CheckAndPerform (bool triggers)
	{
		if (triggers) {
			// Fires only on the frame the sequence first matches; holding it does not repeat the
			// language switch.
			if (!justSwitched) {
				Perform();
			}
			
			justSwitched = true;
		} else {
			justSwitched = false;
		}
	}
	
	void Perform ()
	{
		if (LocalizationManager._ != null)
			LocalizationManager._.DebugUseChinese();
	}
}
