/// <summary>
/// Steps the netplay match a frame only when both sides' inputs for it are there.
/// </summary>
public class FrameRegulator
{
	public enum reasons
	{
		BUFFER_FILLING,
		WAITING_FOR_REMOTE,
		OTHER,
	}
}
