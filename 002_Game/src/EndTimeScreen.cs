using System;
using UnityEngine;

/// <summary>
/// The in-match screen for pause, half time, full time and disconnection.
/// </summary>
public class EndTimeScreen : MonoBehaviour
{
	public static EndTimeScreen _;

	public enum MessageScreenTypes
	{
		pause,
		pauseNetPlay,
		halfTime,
		fullTime,
	}

	public void Show(MessageScreenTypes type, Action onExit) { throw new NotImplementedException("#7"); }
	public void Hide() { throw new NotImplementedException("#7"); }
	public void SetNetplayer(bool home, string onlineID, int ranking, string status) { throw new NotImplementedException("#7"); }
	public void ShowDisconnection(string reason) { throw new NotImplementedException("#7"); }
	public void StepUpdate() { throw new NotImplementedException("#7"); }
	public void Quit() { throw new NotImplementedException("#7"); }
}
