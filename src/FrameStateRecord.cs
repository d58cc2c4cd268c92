/// <summary>
/// Holds the recordable object a saved state belongs to; replay restores through it.
/// </summary>
public class FrameStateRecord {
	public IRecordable target { get; private set; }
	public FrameStateRecord(IRecordable target) {
		this.target = target;
	}
}
