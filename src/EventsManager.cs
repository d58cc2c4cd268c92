using UnityEngine;
using System;
using Game;
using Messages;
using Rand = UnityEngine.Random;

/// <summary>
/// This holds a single slot. A new event replaces a pending one, with only a warning.
/// </summary>
public static class EventsManager {

	public static EventMessage eventMessage { get; private set; }

	public static void Initialise()
	{
		eventMessage = null;
	}

	public static void StepUpdate()
	{
		// Once we've arrived at frame with a message queued up, send it off and pop it
		if ( eventMessage != null && Frame.frameCount >= eventMessage.frame )
		{
			// The event is sent on the first step at or after its frame, so a late step still
			// delivers it.
			Global._.SendMessage( Referee._, eventMessage );
			eventMessage = null;
		}
	}

	public static void AddEvent( EventMessage msg )
	{
		if ( eventMessage != null )
			Debug.LogWarning( "Adding an event while a previous one has not been used yet!" );

		eventMessage = msg;
	}
}
