/*
 * Counts match time down in a coroutine that runs only after StartClock sets a duration, adding to
 * the stoppage time while stoppage is on. When time falls to minus the stoppage time, it marks
 * time up, records that moment and sends TimeUp to the Referee; after that the count freezes.
 * HasStoppedFor measures game time since that moment.
 */
using UnityEngine;
using System.Collections;
using Messages;

namespace Game {
public class Clock : ProcThread {

	/****************************************************************/
	// Instance

	public static Clock _;

	/****************************************************************/
	// Base

	public Clock(ClockPlatform platform)
	{
		_ = this;

		paused = platform.pausedOnStart;
		// Negative until StartClock, which keeps Update from running the coroutine.
		m_initialTime = -1;
		time = 0f;
		stoppageTime = 0f;

		AddProc( _Base_() );
	}

	public float    time { get; private set; }
	public float    timeNormalized { get { return time / m_initialTime;  } }
	public int      timeSecs { get { return (int)time; } }
	public bool     paused { get; private set; }
	public bool     timeUp { get; private set; }
	public bool		stoppage { get; private set; }
	public float	stoppageTime { get; private set; }
	/// <summary>
	/// True once the countdown has passed zero while stoppage time keeps play going.
	/// </summary>
	public bool     inAdditionalTime { get { return stoppageTime > 0f && time <= 0f; } }
	public bool     infinite { get; private set; }

	int             m_initialTime;
	float           m_timeUpAt;

	public void     ForceTime( int seconds ) { time = seconds; stoppageTime = 0f; }
	public void     HaltClock() { paused = true; }
	public void     ContinueClock() { paused = false; }

	public void		StoppageBegin() { stoppage = true; }
	public void		StoppageEnd() { stoppage = false; }

	System.Collections.IEnumerable _Base_()
	{
		yield return initialised;

		while (Loop())
		{
			float prevTime = Platform.gameTime;

			// Elapsed covers only this one yield, so a paused frame's time is dropped, because
			// prevTime is taken again on the next pass.
			yield return null;

			if ( paused )
				continue;

			float elapsed = Platform.gameTime - prevTime;
			if ( !timeUp )
			{
				// update clock
				time -= elapsed;
				// Stoppage time pushes the end past zero: with 30 seconds of stoppage, time is up
				// at -30.
				if ( stoppage )
					stoppageTime += elapsed;

				// stop clock?
				if ( time <= -stoppageTime )
				{
					timeUp = true;	
					m_timeUpAt = Platform.gameTime;
					SendMessage( Referee._, new TimeUp() );
				}
			}
		}
	}

	public void Update()
	{
		// Dont prune pre-first-half (kick-off) 

		if ( m_initialTime < 0f )
			return;

		ProcExec();
	}

	/****************************************************************/
	// ClockAPI

	public void StartClock(int durationInSeconds)
	{
		m_initialTime = durationInSeconds;
		time         = m_initialTime;
		stoppage     = false;
		stoppageTime = 0f;
		paused       = false;
		timeUp       = false;
		infinite     = m_initialTime < 0;
	}

	public void Stop()
	{
		time         = m_initialTime;
		stoppage     = false;
		stoppageTime = 0f;
		paused       = true;
		timeUp       = false;
	}

	public bool HasStoppedFor( int seconds )
	{
		// The clock stands still once time is up, so this counts game time from that moment.
		return timeUp && Platform.gameTime - m_timeUpAt >= seconds;
	}
}

} // namespace Game
