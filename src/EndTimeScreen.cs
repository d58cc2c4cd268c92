using System;
using UnityEngine;

/// <summary>
/// The in-match screen for pause, half time, full time and disconnection. It waits for a human's
/// submit; when no side is human it goes on by itself after unattendedTime.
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

	public float unattendedTime = 3f;

	public bool shown { get; private set; }
	public MessageScreenTypes type { get; private set; }
	/// <summary>
	/// The disconnection reason, null on the other screens.
	/// </summary>
	public string message { get; private set; }
	/// <summary>
	/// Home and away online names with ranking and status, as the netplay screens show them.
	/// </summary>
	public string[] netplayers = new string[2];

	Action onExit;
	float shownTime;

	void Awake()
	{
		_ = this;
	}

	public void Show(MessageScreenTypes type, Action onExit)
	{
		this.type = type;
		this.onExit = onExit;
		message = null;
		shown = true;
		shownTime = 0f;
	}

	public void Hide()
	{
		shown = false;
		onExit = null;
	}

	public void SetNetplayer(bool home, string onlineID, int ranking, string status)
	{
		netplayers[home ? 0 : 1] = onlineID + " (" + ranking + status + ")";
	}

	public void ShowDisconnection(string reason)
	{
		Show(type, Quit);
		message = reason;
	}

	public void StepUpdate()
	{
		if (!shown)
			return;
		shownTime += Platform.fixedDeltaTime;
		bool human = Configuration.homeHuman || Configuration.awayHuman;
		if (onExit != null && (human ? Submitted() : shownTime >= unattendedTime))
		{
			Action exit = onExit;
			onExit = null;
			exit();
		}
	}

	static bool Submitted()
	{
		// In netplay the submit comes with the exchanged input, so both machines go on at the same step.
		if (Configuration.netPlay && NetplayConnection._.connected)
			return Game.Captain.home.input.CheckPressed(InputActions.Submit) || Game.Captain.away.input.CheckPressed(InputActions.Submit);
		if (UInput._ != null)
			return UInput._.menuInputs.Exists(input => input != null && input.CheckSubmit());
		return Input.GetButtonDown("Submit");
	}

	/// <summary>
	/// Leaves the match: it is over and its scene root goes.
	/// </summary>
	public void Quit()
	{
		Hide();
		if (Game.Referee._ != null)
			Game.Referee._.matchOver = true;
		if (Global._ != null)
			Destroy(Global._.gameObject);
	}
}
