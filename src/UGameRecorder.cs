/*
 * Records the saved state of registered objects every step into a rolling window of about
 * REPLAY_DURATION seconds, and plays it back. StepUpdate must run once per step. While recording,
 * it appends a frame with one state per target and reuses the oldest frame once the window is
 * full. While replaying, it restores one frame per call and stops after the last. StartReplay
 * snapshots every object found in the records, and StopReplay restores those snapshots, runs the
 * callback and hides the record icon.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class UGameRecorder {
	
	//Create once
	private static UGameRecorder _instance;

	/// <summary>
	/// The single instance is created on first access; instance returns the same object.
	/// </summary>
	public static UGameRecorder _ { get {
		if( _instance == null ) {
			_instance = new UGameRecorder( );
		}
		return _instance;
	}}
	public static UGameRecorder instance { get { return _; } }

	public const float REPLAY_DURATION = 7f;
	public const int MAX_TARGETS = 26;

	LinkedList<ReplayFrame> m_records;
	LinkedListNode<ReplayFrame> m_currentFrame;
	List<IRecordable> m_targets = new List<IRecordable>();
	List<FrameStateRecord> m_onReplayStartState = new  List<FrameStateRecord>();
	OnReplayComplete m_onComplete;

	UGameRecorder( ) {
		m_records = new LinkedList<ReplayFrame>( );
		m_targets = new List<IRecordable>(MAX_TARGETS);
		m_currentFrame = null;
		m_onReplayStartState = new List<FrameStateRecord>(MAX_TARGETS);
		m_onComplete = null;

	}

	/// <summary>
	/// Span between the first and last frame times; 0 with fewer than two frames.
	/// </summary>
	public float recordsDuration { get {
		if(m_records == null || m_records.Count <= 1)
			return 0f;
		return m_records.Last.Value.frameTime - m_records.First.Value.frameTime;
	}}


	private float replaySpeed = 1f;

	/// <summary>
	/// Replay state is simply whether a current frame node exists.
	/// </summary>
	public bool replaying { get { return m_currentFrame != null; } }

	public void StepUpdate( ) {
		if(replaying) {
			ReplayFrame current = m_currentFrame.Value;
			for( int i = 0 ; i < current.frameRecords.Count ; ++i ) {
				FrameStateRecord stateRecord = current.frameRecords[i];
				stateRecord.target.RestoreState( stateRecord, current.frameTime, replaySpeed);
			}
			m_currentFrame = m_currentFrame.Next;
			if(m_currentFrame == null ) {
				StopReplay( );
			}
		} else if(m_targets.Count > 0) {
			ReplayFrame record;
			// Once the frames span 7 seconds or more, the oldest frame is removed and refilled, so
			// the window stays near 7 seconds without new allocations.
			if( recordsDuration >= REPLAY_DURATION ) {
				record = m_records.First.Value;
				m_records.RemoveFirst( );
				record.frameRecords.Clear();
			} else {
				record = new ReplayFrame();
			}


			record.frameTime = Platform.gameTime;
			for( int i = 0 ; i < m_targets.Count ; ++ i ) {
				record.frameRecords.Add( m_targets[i].SaveState() );
			}
			m_records.AddLast( record );
		}
	}

	public void AddToTargets(IRecordable target) {
		if(m_targets.Contains(target))
			return;
		m_targets.Add(target);
	}

	public void RemoveFromTargets(IRecordable target) {
		m_targets.Remove(target);
	}

	private static List<IRecordable> targetsBuffer = new List<IRecordable>(MAX_TARGETS);

	/// <summary>
	/// With no frames the callback runs at once and no replay starts. Targets are gathered from the
	/// frames, not m_targets, so objects removed since recording are still replayed and restored.
	/// </summary>
	public void StartReplay(OnReplayComplete callback)
    {
		replaySpeed = 1f;
		if(m_records.Count <= 0){
            if (callback != null)
            {
                callback();
            }			
			return;
		}
		targetsBuffer.Clear();
		foreach( ReplayFrame frame in m_records ) {
            for (int i = 0; i < frame.frameRecords.Count; ++i)
            {
                FrameStateRecord record = frame.frameRecords[i];
                if (!targetsBuffer.Contains(record.target))
                    targetsBuffer.Add(record.target);
            }
		}
		m_onReplayStartState.Clear();
		for(int i = 0 ; i < targetsBuffer.Count ; ++i ) {
			IRecordable target = targetsBuffer[i];
			m_onReplayStartState.Add(target.SaveState());
			target.OnReplayStart();
		}
		// Playback begins on the next StepUpdate, which also stops recording for its duration.
		m_currentFrame = m_records.First;
		m_onComplete = callback;
		RecordIcon._.Show();
	}

	/// <summary>
	/// Runs on its own after the last frame, or can be called to end early. The frame is cleared
	/// first, so replaying is already false when the callback runs.
	/// </summary>
	public void StopReplay() {

		m_currentFrame = null;
		for(int i = 0 ; i < m_onReplayStartState.Count ; ++i ) {
			var record = m_onReplayStartState[i];
			record.target.RestoreState(record, Platform.gameTime, replaySpeed);
			record.target.OnReplayEnd();
		}
        if (m_onComplete != null)
        {
            m_onComplete();
        }
		RecordIcon._.Hide();
	}

	/// <summary>
	/// Drops all frames and targets without restoring any snapshot taken by StartReplay.
	/// </summary>
	public void Reset() {
		m_records.Clear();
		m_targets.Clear();
		m_currentFrame = null;
		m_onReplayStartState.Clear();
		m_onComplete = null;
		replaySpeed = 1f;
		if(RecordIcon._ != null) RecordIcon._.Hide();
	}

	const string logFile = "GameRecorder.log";
	
    [Conditional("BUILD_DEBUG")]
    [Conditional("BUILD_RELEASE")]
    [Conditional("DEBUG_FACILITIES")]
    public static void Log(string msg) {
	}

	static bool firstLog = true;
}
