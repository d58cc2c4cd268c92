/// <summary>
/// Steps the netplay match a frame only when both sides' inputs for it are there. This machine's
/// pad is read delay frames ahead of the frame that applies it, kept in its channel and sent with
/// NetInputSharing; the other side's inputs arrive in remote. Each fixed update is reported to
/// GameHUD.RegisterFrameResolution.
/// </summary>
public class FrameRegulator
{
	public enum reasons
	{
		BUFFER_FILLING,
		WAITING_FOR_REMOTE,
		OTHER,
	}

	public const int delay = 3;

	/// <summary> The frame being stepped, from 0: the channels' CurrentInput is its input. </summary>
	public static int frame;

	/// <summary> Why the last unresolved fixed update did not step. </summary>
	public reasons reason { get; private set; }

	readonly LocalController local;
	readonly TurnBasedInputChannel remote;
	bool disconnected;

	public FrameRegulator(LocalController local, TurnBasedInputChannel remote)
	{
		frame = -1;
		this.local = local;
		this.remote = remote;
	}

	/// <summary>
	/// True when the next frame can be stepped now (frame is then that frame). A connection lost
	/// while the remote frame is missing shows the disconnection screen once.
	/// </summary>
	public bool Step()
	{
		int next = frame + 1;
		if (local.channel.inputs.Count <= next + delay)
		{
			local.StepUpdate();
			local.RegisterState();
			NetInputSharing.SendInputState(local.channel.inputs.Count - 1, local.state);
		}
		bool resolved = false;
		if (local.channel.inputs.Count <= delay)
			reason = reasons.BUFFER_FILLING;
		else if (remote.inputs.Count <= next)
			reason = NetplayConnection._.connected ? reasons.WAITING_FOR_REMOTE : reasons.OTHER;
		else
			resolved = true;
		if (resolved)
			frame = next;
		else if (reason == reasons.OTHER && !disconnected && GameHUD._ != null)
		{
			disconnected = true;
			GameHUD._.ShowDisconnectionScreen(NetplayConnection._.status.ToString());
		}
		// The HUD stands still while the match waits, except for the disconnection screen.
		Game.Frame.skipUpdate = !resolved && !disconnected;
		if (GameHUD._ != null)
			GameHUD._.RegisterFrameResolution(resolved, (int)reason);
		return resolved;
	}
}
