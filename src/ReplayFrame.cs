/*
 * One recorded step: the game time it was taken at and the saved state of each recorded target.
 */
using System.Collections.Generic;

public class ReplayFrame {
	public float frameTime;
	public List<FrameStateRecord> frameRecords = new List<FrameStateRecord>(UGameRecorder.MAX_TARGETS);
	public override string ToString () {
		return string.Format("[t: {0}] recorded state of {1} objects", frameTime, frameRecords != null ? frameRecords.Count : 0);
	}
}
