/// <summary>
/// An object whose state UGameRecorder saves each step and restores during a replay.
/// </summary>
public interface IRecordable {
	FrameStateRecord SaveState();
	void RestoreState(FrameStateRecord record, float time, float speed);
	void OnReplayStart();
	void OnReplayEnd();
}
