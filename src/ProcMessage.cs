/// <summary>
/// Base of every message a ProcThread queues and delivers; sender is set by SendMessage.
/// </summary>
public class ProcMessage {
	public ProcThread sender;
}
