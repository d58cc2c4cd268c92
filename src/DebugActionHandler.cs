/*
 * Each frame checks every menu input, or every game controller when no menu exists, for the debug
 * sequence. On the first frame any of them holds it, localization switches to Chinese, and only
 * once per press.
 */
using UnityEngine;

public class DebugActionHandler : MonoBehaviour
{
	/// <summary>
	/// Whether any input held the debug sequence on the last frame checked.
	/// </summary>
	bool			justSwitched;
	
	public void Update ()
	{
		bool triggers = false;
		// Menu inputs take priority over game controllers. With neither singleton present,
		// justSwitched keeps its old value.
		if (MenuMaster._ != null) {
			foreach (MenuInput input in UInput._.menuInputs) {
				triggers |= input != null && input.CheckDebugSequence();
			}
			CheckAndPerform(triggers);
		} else if (Global._ != null) {
			for (int i = 0; i < Game.Input.controllers.Count; i ++) {
				Game.Input input = Game.Input.controllers[i];
				triggers |= input != null && input.CheckDebugSequence();
			}
			CheckAndPerform(triggers);
		}
	}
	
	void CheckAndPerform (bool triggers)
	{
		if (triggers) {
			// Edge trigger: holding the sequence over many frames performs only once, and
			// releasing re-arms it.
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
