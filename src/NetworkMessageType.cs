/// <summary>
/// Kinds of netplay message, each sent as one type byte and queued separately.
/// </summary>
public enum NetworkMessageType {
	PrematchInfo, SynchronizedInput,
}
