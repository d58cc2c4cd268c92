/*
 * Runs matchmaking as one persistent singleton whose Update steps cooperative process coroutines.
 * Requests arrive as messages: _Base_ rejects all but Startup and errors, and _StartUp_ posts the
 * Matching startup, then runs _MatchmakingChaperone_, whose handlers accept requests and start a
 * flow for finding, inviting, accepting, quitting or cancelling. Flows post one Matching request
 * at a time through PostRequest and wait with _WaitForCompletion_. Most failures send an Error
 * message that fails the current request and switches to _Error_. Successful flows end in
 * _PrepareForMatch_, which connects, locks the session, exchanges prematch info, then starts and
 * holds the match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class Matchmaking : ProcBehaviour {
	/// <summary>
	/// Singleton instance; Awake keeps the first one and destroys later duplicates.
	/// </summary>
	public static Matchmaking _;

	public enum Status {
		NotStarted, StartingUp, Available, FindingMatch, Inviting, AcceptingInvitation, PrepingMatch, StartingMatch, InMatch, ExitingMatch, Canceling, Error,
	}

	#region Properties

	public static Status status { get; private set; }
	/// <summary>
	/// False only in NotStarted and Available; every other status, Error included, counts as busy.
	/// </summary>
	public static bool Busy { get { return status!=Status.Available && status!=Status.NotStarted; } }

	#endregion

	#region Behaviour methods

	void Awake() {
		// A second Matchmaking object destroys itself and returns before it can replace _.
		if( _ != null ) {
			Destroy( gameObject );
			return;
		}
		_ = this;
		// Persists across scene loads so the running processes and their state survive.
		DontDestroyOnLoad( gameObject );
	}
	void Start() {
		// _Base_ is the root process; the other processes are started from handlers registered in
		// it and its descendants.
		AddProc( _Base_() );
	}
	public void Update() {
		ProcExec();
	}

	#endregion

	#region Proc methods

	/// <summary>
	/// Main flow control; Handles requests that can be called in any (forseen) state, so that we IGNORE them when not expected.
	/// </summary>
	/// <returns></returns>
	IEnumerable _Base_() {
		// Before startup these five request types are rejected with NotStarted, so callers get an
		// error instead of waiting.
		bool FindMatchRejectedHandler( ProcMessage m ) { ( m as Requests.FindMatch ).Reject( Matching.ErrorCode.NotStarted ); return true; }
		bool InviteFriendRejectedHandler( ProcMessage m ) { ( m as Requests.InviteFriend ).Reject( Matching.ErrorCode.NotStarted ); return true; }
		bool AcceptInvitationRejectedHandler( ProcMessage m ) { ( m as Requests.AcceptInvitation ).Reject( Matching.ErrorCode.NotStarted ); return true; }
		bool CancelRejectedHandler( ProcMessage m ) { ( m as Requests.Cancel ).Reject( Matching.ErrorCode.NotStarted ); return true; }
		bool QuitMatchRejectedHandler( ProcMessage m ) { ( m as Requests.QuitMatch ).Reject( Matching.ErrorCode.NotStarted ); return true; }

		bool StartupHandler( ProcMessage m ) {
			var req = m as Requests.Startup;
			AcceptRequest( req );
			// Status changes before the startup process is added, so Busy is true from this point
			// on.
			status = Status.StartingUp;
			AddProc( _StartUp_( req ) );
			return true;
		}
		bool ErrorHandler( ProcMessage m ) {
			Matchmaking.Messages.Error msg = m as Matchmaking.Messages.Error;
			// Fails the request being served, if any, before the running sub-process is
			// terminated, so its caller gets the error code. The chaperone's ErrorHandler below
			// does the same.
			if( processingRequest != null ) FailRequest( processingRequest, msg.error );
			TerminateSubProc();
			AddProc( _Error_( msg.error ) );
			return true;
		}

		On( typeof( Matchmaking.Requests.FindMatch ), FindMatchRejectedHandler );
		On( typeof( Matchmaking.Requests.InviteFriend ), InviteFriendRejectedHandler );
		On( typeof( Matchmaking.Requests.AcceptInvitation ), AcceptInvitationRejectedHandler );
		On( typeof( Matchmaking.Requests.Cancel ), CancelRejectedHandler );
		On( typeof( Matchmaking.Requests.QuitMatch ), QuitMatchRejectedHandler );

		On( typeof( Matchmaking.Requests.Startup ), StartupHandler );
		On( typeof( Matchmaking.Messages.Error ), ErrorHandler );

		// Initialization barrier
		yield return initialised;

		while( Loop() ) {
			status = Status.NotStarted;
			yield return null;
		}
	}
	IEnumerable _StartUp_( Matchmaking.Requests.Startup request ) {
		// Initialization barrier
		yield return initialised;

		// Shows the checking message; a failed Matching startup below sends an Error message, and
		// the error handler then fails the incoming Startup.
		MatchmakingMessages.CheckingInternet( false );

		var req = new Matching.Requests.Startup();
		PostRequest( req );
		yield return _WaitForCompletion_( req );

		if( req.hasError ) { FireError( req.error ); yield break; }

		// Completed before entering the chaperone, so its handlers can accept the next request.
		CompleteRequest( request );
		yield return _MatchmakingChaperone_();
	}
	/// <summary>
	/// Defines what commands should be active after successful startup and while idling
	/// </summary>
	/// <returns></returns>
	IEnumerable _MatchmakingChaperone_() {
		bool FindMatchHandler( ProcMessage m ) {
			var req = m as Requests.FindMatch;
			AcceptRequest( req );
			status = Status.FindingMatch;
			// Clears any earlier Matching error first. Find-match runs the infinite variant, which
			// keeps joining or advertising until a session is current.
			Matching.ClearError();
			AddProc( _FindMatchInfinite_( req ) );
			return true;
		}
		bool InviteFriendHandler( ProcMessage m ) {
			var req = m as Requests.InviteFriend;
			AcceptRequest( req );
			status = Status.Inviting;
			AddProc( _InviteFriend_( req ) );
			return true;
		}
		bool AcceptInvitationHandler( ProcMessage m ) {
			var req = m as Requests.AcceptInvitation;
			AcceptRequest( req );
			status = Status.AcceptingInvitation;
			AddProc( _AcceptInvitation_( req ) );
			return true;
		}
		bool QuitMatchHandler( ProcMessage m ) {
			var req = m as Requests.QuitMatch;
			// Quitting outside a match is marked done without being accepted, so it never occupies
			// processingRequest.
			if( status != Status.InMatch ) req.Done();
			else {
				AcceptRequest( req );
				// The match flow is terminated before the quit flow starts cleanup.
				TerminateSubProc();
				status = Status.ExitingMatch;
				AddProc( _QuitMatch_( req ) );
			}
			return true;
		}
		bool ErrorHandler( ProcMessage m ) {
			Matchmaking.Messages.Error msg = m as Matchmaking.Messages.Error;
			if( processingRequest != null ) FailRequest( processingRequest, msg.error );
			TerminateSubProc();
			AddProc( _Error_( msg.error ) );
			return true;
		}

		bool CancelHandler( ProcMessage m ) {
			var req = m as Requests.Cancel;
			// A second cancel while already cancelling is just marked done; accepting it would
			// throw, because the first cancel is still pending.
			if( status == Status.Canceling ) req.Done();
			else {
				// Order matters: the running request is cancelled first to free processingRequest,
				// otherwise AcceptRequest would throw for the new cancel.
				CancelPendingRequest();
				AcceptRequest( req );
				TerminateSubProc();
				status = Matchmaking.Status.Canceling;
				AddProc( _Cancel_( req ) );
			}
			return true;
		}

		// Always allow platform-syscall requests
		On( typeof( Matchmaking.Requests.Startup ), ( m ) => {
			// Startup after startup has nothing left to do, so it is accepted and completed at
			// once.
			var req = m as Requests.Startup;
			AcceptRequest( req );
			CompleteRequest( req );
			return true;
		} );

		On( typeof( Matchmaking.Requests.FindMatch ), FindMatchHandler );
		On( typeof( Matchmaking.Requests.InviteFriend ), InviteFriendHandler );
		On( typeof( Matchmaking.Requests.AcceptInvitation ), AcceptInvitationHandler );
		On( typeof( Matchmaking.Requests.QuitMatch ), QuitMatchHandler );
		On( typeof( Matchmaking.Requests.Cancel ), CancelHandler );

		On( typeof( Matchmaking.Messages.Error ), ErrorHandler );

		// Initialization barrier
		yield return initialised;

		while( Loop() ) {
			status = Matchmaking.Status.Available;
			yield return null;
		}
	}

	public void FailConnection() {
		// Errors are sent as messages instead of being handled inline, so whichever handlers are
		// active decide how to fail the request and enter _Error_.
		SendMessage( procThread, new Matchmaking.Messages.Error( Matching.ErrorCode.ConnectionFailed ) );
	}
	public void FireError( Matching.ErrorCode err ) {
		SendMessage( procThread, new Matchmaking.Messages.Error( err ) );
	}
	IEnumerable _WaitForCompletion_( AsyncRequestBase<Matching.ErrorCode> request ) {
		// Initialization barrier
		yield return initialised;

		// A null request returns immediately.
		if( request == null ) yield break;

		// Waits at least half a second even when the request finishes early. For example, a
		// request done 0.1 s after startTime keeps the loop going until startTime + 0.5.
		var startTime = Platform.universalTime;
		const double minimumDelay = 0.5f;
		while( request.pending || Platform.universalTime <= startTime + minimumDelay ) yield return null;
	}

	IEnumerable _Cancel_( Requests.Cancel request ) {
		// Update status
		status = Matchmaking.Status.Canceling;

		// Initialization barrier
		yield return initialised;

		MatchmakingMessages.Cancelling( false );

		yield return _CancelInternal_();

		// The overlay is hidden only after cleanup has finished.
		MatchmakingOverlay.Hide( false );

		// Accept, execute and complete this request
		CompleteRequest( request );
	}
	IEnumerable _CancelInternal_() {
		// Initialization barrier
		yield return initialised;

		// Closes the network connection first, then posts a cancel for the last Matching request;
		// a failed cancel is only logged, so cleanup continues.
		NetplayConnection._.CloseConnection();
		if( waitingForRequest != null ) {
			var lastRequest = new Matching.Requests.Cancel( waitingForRequest );
			PostRequest( lastRequest );
			yield return _WaitForCompletion_( lastRequest );
			if( lastRequest.hasError ) {
				Debug.LogWarning( "CancelMatching failed, this is not the place we want to be :( error is " + lastRequest.error );
			}
		}
		// Cleared even when the cancel failed, so the next PostRequest is not blocked by the old
		// request.
		waitingForRequest = null;

		// Resets the match seed to a fixed value and clears the invite flag for the next attempt.
		matchSeed = 1234;
		sessionFromInvite = false;
	}
	/// <summary>
	/// Holds the error state. It cleans up through _CancelInternal_, then re-issues the message for
	/// the latest error on each pass until a Cancel request ends it.
	/// </summary>
	IEnumerable _Error_( Matching.ErrorCode errCode ) {
		var error = errCode;
		bool quit = false;

		// Update status
		status = Matchmaking.Status.Error;

		bool ErrorHandler( ProcMessage m ) {
			// A later error replaces the one shown, without running the cleanup again.
			error = ( m as Messages.Error ).error;
			return true;
		}
		bool CancelHandler( ProcMessage m ) {
			var req = m as Requests.Cancel;
			// Cancel is the only request handled here; it clears the Matching error and completes
			// at once, and quit ends the loop after one more message pass.
			AcceptRequest( req );
			Matching.ClearError();
			quit = true;
			CompleteRequest( req );
			return true;
		}

		On( typeof( Messages.Error ), ErrorHandler );
		On( typeof( Requests.Cancel ), CancelHandler );

		// Initialization barrier
		yield return initialised;

		yield return _CancelInternal_();

		while( Loop() ) {
			// GameOutOfDate and SessionOutOfDate share a message; codes not listed get the
			// unknown-error message.
			switch( error ) {
				case Matching.ErrorCode.NotConnected:
					MatchmakingMessages.NotConnected();
					break;
				case Matching.ErrorCode.GameOutOfDate:
				case Matching.ErrorCode.SessionOutOfDate:
					MatchmakingMessages.OutOfDate();
					break;
				case Matching.ErrorCode.NotSignedIn:
					MatchmakingMessages.NotSignedIn();
					break;
				case Matching.ErrorCode.AccountAgeRestricted:
					MatchmakingMessages.AgeRestricted();
					break;
				case Matching.ErrorCode.AccountUnelligible:
					MatchmakingMessages.AccountUpgradeNeeded();
					break;
				case Matching.ErrorCode.SessionUnavailable:
					if( sessionFromInvite ) MatchmakingMessages.SessionUnavailable();
					else MatchmakingMessages.CancelTryAgain();
					break;
				case Matching.ErrorCode.SessionInvalid:
					if( sessionFromInvite ) MatchmakingMessages.SessionJoinedInvalid();
					else MatchmakingMessages.SessionJoinedInvalidTryAgain();
					break;
				case Matching.ErrorCode.ConnectionFailed:
					MatchmakingMessages.CantConnectToRemote();
					break;
				case Matching.ErrorCode.FailedToJoin:
					MatchmakingMessages.FailedToJoin();
					break;
				default:
					MatchmakingMessages.UnknownErrorOccured();
					break;
			}
			if( quit ) yield break;
			yield return null;
		}
	}
	IEnumerable _AcceptInvitation_( Matchmaking.Requests.AcceptInvitation request ) {
		// Initialization barrier
		yield return initialised;

		MatchmakingMessages.AcceptingInvitation();
		NetManager.playAgainstFriend = true;
		sessionFromInvite = true;

		var invitationAccepted = new Matching.Requests.AcceptInvitation();
		PostRequest( invitationAccepted );
		yield return _WaitForCompletion_( invitationAccepted );
		// A null session value is treated as a failure too, reported with whatever error code the
		// request carries.
		if( invitationAccepted.hasError || invitationAccepted.value == null ) { FireError( invitationAccepted.error ); yield break; }

		// Prep for match
		yield return _PrepareForMatch_( request, invitationAccepted.value );
	}
	IEnumerable _InviteFriend_( Matchmaking.Requests.InviteFriend request ) {
		// Initialization barrier
		yield return initialised;

		// Two Matching steps run in order: create a private session, then invite into it.
		sessionFromInvite = false;
		NetManager.playAgainstFriend = true;
		MatchmakingMessages.PrepInvite();

		var sessionCreated = new Matching.Requests.CreatePrivateSession();
		PostRequest( sessionCreated );
		yield return _WaitForCompletion_( sessionCreated );
		if( sessionCreated.hasError || sessionCreated.value == null ) { FireError( sessionCreated.error ); yield break; }

		MatchmakingMessages.SelectPlayerToInvite();
		var invitationDone = new Matching.Requests.InviteToSession();
		PostRequest( invitationDone );
		yield return _WaitForCompletion_( invitationDone );
		if( invitationDone.hasError ) { FireError( invitationDone.error ); yield break; }

		// A canceled invite cancels the incoming request instead of raising an error.
		if( invitationDone.canceled ) {
			MatchmakingMessages.InvitationCancelled();
			CancelRequest( request );
			yield break;
		}

		MatchmakingMessages.WaitingForFriend();
		// A timeout here still falls through to _PrepareForMatch_, whose member check fails when
		// fewer than two members are present.
		yield return _WaitingForPlayers_( request, sessionCreated.value );

		// Prep for match
		yield return _PrepareForMatch_( request, sessionCreated.value );
	}
	IEnumerable _FindMatch_( Matchmaking.Requests.FindMatch request ) {
		// Initialization barrier
		yield return initialised;

		// Search and behave
		Matching.Session finalSession = null;

		// One-shot flow: join the best session found, or create a public one and wait for an
		// opponent.
		yield return _SearchForSessions_( request );

		finalSession = RetrieveBestSession();
		if( finalSession == null ) {
			MatchmakingMessages.CreatingSession();
			var sessionCreated = new Matching.Requests.CreatePublicSession();
			PostRequest( sessionCreated );
			yield return _WaitForCompletion_( sessionCreated );
			if( sessionCreated.hasError ) { FireError( sessionCreated.error ); yield break; }
			if( sessionCreated.value == null ) {
				FireError( Matching.ErrorCode.SessionCreationFailed ); yield break;
			}
			finalSession = sessionCreated.value;

			MatchmakingMessages.WaitingForOpponent();
			yield return _WaitingForPlayers_( request, finalSession );
		} else {
			MatchmakingMessages.TryingToJoinSession();
			var sessionJoined = new Matching.Requests.JoinSession( finalSession );
			PostRequest( sessionJoined );
			yield return _WaitForCompletion_( sessionJoined );
			if( sessionJoined.hasError ) {
				// A failed join marks the session bad, so RetrieveBestSession skips it in later
				// searches.
				AddBadSession( finalSession );
				FireError( sessionJoined.error );
				yield break;
			}
			// A join that returns an empty or different session is reported as ConnectionFailed.
			if( sessionJoined.value == null || !finalSession.Equals( sessionJoined.value ) ) {
				FireError( Matching.ErrorCode.ConnectionFailed );
				yield break;
			}
		}

		// Prep for match
		yield return _PrepareForMatch_( request, finalSession );
	}
	IEnumerable _FindMatchInfinite_( Matchmaking.Requests.FindMatch request ) {
		// Initialization barrier
		yield return initialised;

		yield return _SearchForSessions_( request );

		// Alternates between joining and advertising until Matching has a current session. A
		// failed join marks that session bad, so the next pass moves on to another one or
		// advertises.
		while( Matching.currentSession == null ) {
			var finalSession = RetrieveBestSession();
			if( finalSession != null ) yield return _JoinSession_( finalSession );
			else yield return _AdvertiseAndSearch_( request );
		}

		// Prep for match
		yield return _PrepareForMatch_( request, Matching.currentSession );
	}
	IEnumerable _FindMatchAlternateInfinite_( Matchmaking.Requests.FindMatch request, bool loopOnFailure ) {
		bool ErrorHandler( ProcMessage m ) {
			// Returns loopOnFailure for the listed session and connection errors and false for all
			// others.
			switch( ( m as Matchmaking.Messages.Error ).error ) {
				case Matching.ErrorCode.Unknown:
				case Matching.ErrorCode.SessionUnavailable:
				case Matching.ErrorCode.SessionInvalid:
				case Matching.ErrorCode.SessionOutOfDate:
				case Matching.ErrorCode.ConnectionFailed:
				case Matching.ErrorCode.FailedToJoin:
					return loopOnFailure;
			}
			return false;
		}

		On( typeof( Matchmaking.Messages.Error ), ErrorHandler );

		// Initialization barrier
		yield return initialised;

		// Loop on this bit until success or CrashLand
		bool readyForMatch = false;
		// The inner loop breaks on a failure or after the match flow returns. The outer loop then
		// cleans up and clears the Matching error before searching again.
		Matching.Session finalSession = null;

		while( Loop() ) {
			while( Loop() ) {
				// Leave current session, if any
				yield return _LeaveSession_();
				// One frame passes between leaving the session and the next search.
				yield return null;

				// Search and behave
				yield return _SearchForSessions_( request );

				finalSession = RetrieveBestSession();
				if( finalSession == null ) {
					// No sessions found, be an advertiser
					MatchmakingMessages.CreatingSession();
					var sessionCreated = new Matching.Requests.CreatePublicSession();
					PostRequest( sessionCreated );
					yield return _WaitForCompletion_( sessionCreated );
					if( sessionCreated.hasError || sessionCreated.value == null ) { FireError( sessionCreated.error ); break; }

					finalSession = sessionCreated.value;

					MatchmakingMessages.WaitingForOpponent();

					var searchStartTime = Platform.universalTime;
					// Advertises for a random 5 to 15 seconds. If nobody joins, readyForMatch
					// stays false and the inner loop goes round to leave and search again.
					var searchTimeOutAfter = UnityEngine.Random.Range( 5.0f, 15.0f );
					while( Loop() && finalSession.membersCount < 2 && Platform.universalTime <= searchStartTime + searchTimeOutAfter ) yield return null;
					readyForMatch = finalSession.membersCount >= 2;
				} else {
					// Sessions found, become the invitee
					MatchmakingMessages.TryingToJoinSession();
					var sessionJoined = new Matching.Requests.JoinSession( finalSession );
					PostRequest( sessionJoined );
					yield return _WaitForCompletion_( sessionJoined );
					if( sessionJoined.hasError || sessionJoined.value == null || !finalSession.Equals( sessionJoined.value ) ) {
						AddBadSession( finalSession );
						FireError( sessionJoined.error );
						break;
					}
					readyForMatch = true;
				}

				// Prep for match
				if( readyForMatch ) {
					yield return _PrepareForMatch_( request, finalSession );
					break;
				}
			}

			yield return _CancelInternal_();
			Matching.ClearError();
		}
	}
	IEnumerable _SearchForSessions_( Matchmaking.Requests.FindMatch request ) {
		// Initialization barrier
		yield return initialised;

		// Marks this as public matchmaking before posting the search. On error it sends an Error
		// message but still returns to its caller.
		NetManager.playAgainstFriend = false;
		MatchmakingMessages.SearchingPlayers( false );

		sessionFromInvite = false;

		var searchComplete = new Matching.Requests.SearchForSessions();
		PostRequest( searchComplete );

		yield return _WaitForCompletion_( searchComplete );
		if( searchComplete.hasError ) { FireError( searchComplete.error ); }
	}
	IEnumerable _AdvertiseAndSearch_( Matchmaking.Requests.FindMatch request ) {
		// Initialization barrier
		yield return initialised;

		// Creates a public session and searches again every five seconds while waiting. It stops
		// once its own session has two members or a search finds a joinable session.
		MatchmakingMessages.CreatingSession();
		var sessionCreated = new Matching.Requests.CreatePublicSession();
		PostRequest( sessionCreated );
		yield return _WaitForCompletion_( sessionCreated );
		if( sessionCreated.hasError || sessionCreated.value == null ) { FireError( sessionCreated.error ); yield break; }

		var advertisingSession = sessionCreated.value;

		MatchmakingMessages.WaitingForOpponent();

		Matching.Requests.SearchForSessions searchComplete = null;
		// The first search waits a full cycle: with the session created at t=0, it is posted only
		// once the time passes 5.
		var lastSearchStart = Platform.universalTime;
		const double searchCycleDuration = 5.0f;
		bool searchPending = false;
		bool waitingForNextSearch = true;
		Matching.Session foundSession = null;

		while( Loop() ) {
			// searchPending mirrors the posted search's pending flag. When that flag drops, the
			// next pass inspects the result, and waitingForNextSearch then arms the next cycle.
			if( !searchPending ) {
				if( waitingForNextSearch ) {
					if( Platform.universalTime > lastSearchStart + searchCycleDuration ) {
						waitingForNextSearch = false;
						searchPending = true;
						lastSearchStart = Platform.universalTime;
						searchComplete = new Matching.Requests.SearchForSessions();
						PostRequest( searchComplete );
					}
				} else {
					if( searchComplete.hasError ) {
						FireError( searchComplete.error );
					} else { // Search complete, check for results
						foundSession = RetrieveBestSession();
						if( foundSession != null ) break;
						waitingForNextSearch = true;
					}
				}
			} else searchPending = searchComplete.pending;

			if( advertisingSession.membersCount >= 2 ) {
				break;
			}
			yield return null;
		}

		// Waits for any search still in flight, so the next PostRequest is not rejected. A search
		// that was never posted is null and returns at once.
		yield return _WaitForCompletion_( searchComplete );

		if( foundSession != null ) {
			// Leaves the advertised session before joining the found one.
			yield return _LeaveSession_();
			yield return _JoinSession_( foundSession );
		}
	}
	IEnumerable _JoinSession_( Matching.Session session ) {
		// Initialization barrier
		yield return initialised;

		// Found sessions, try to join one
		MatchmakingMessages.TryingToJoinSession();
		var sessionJoined = new Matching.Requests.JoinSession( session );
		PostRequest( sessionJoined );
		yield return _WaitForCompletion_( sessionJoined );
		// A join error only marks the session bad and returns without an Error message, so the
		// caller can retry. An empty or mismatched result is reported as FailedToJoin.
		if( sessionJoined.hasError ) { AddBadSession( session ); yield break; }
		if( sessionJoined.value == null || !sessionJoined.value.Equals( session ) ) {
			FireError( Matching.ErrorCode.FailedToJoin ); yield break;
		}
	}

	IEnumerable _WaitingForPlayers_( Matchmaking.MatchmakingRequest request, Matching.Session session ) {
		// Initialization barrier
		yield return initialised;

		// Waits up to 30 seconds for a second member; on timeout it closes the connection and
		// cancels the outstanding Matching request through _CancelInternal_.
		bool timedOut = false;
		var startTime = Platform.universalTime;
		var totalTime = 30.0;
		var lastStep = 0.0;
		var elapsed = 0.0;
		while( Loop() && session.membersCount < 2 && !timedOut ) {
			elapsed = Platform.universalTime - startTime;
			var perc = elapsed / totalTime;
			if( ( elapsed - lastStep ) > 1 ) {
				lastStep = elapsed;

			}
			timedOut = elapsed > totalTime;
			yield return null;
		}

		if( timedOut )
			yield return _CancelInternal_();
	}
	IEnumerable _PrepareForMatch_( Matchmaking.MatchmakingRequest request, Matching.Session session ) {
		// Registered first, before any of the early exits below.
		OnExit( () => {
			NetplayConnection._.CloseConnection();
			return true;
		} );

		// Initialization barrier
		yield return initialised;

		// With fewer than two members there is no opponent, so it reports ConnectionFailed.
		if( session.membersCount < 2 ) {
			FailConnection();
			yield break;
		}

		status = Matchmaking.Status.PrepingMatch;

		try {
			// The host or guest role comes from the session. An exception here marks the session
			// bad and fails the connection instead of propagating.
			if( session.isHost ) NetplayConnection._.HostConnection( session );
			else NetplayConnection._.ConnectAsGuest( session );
		} catch( Exception ex ) {
			AddBadSession( session );
			FailConnection();
			Debug.LogError( "NetplayConnection triggered an exception: \n" + ex.ToString() );
			yield break;
		}
		yield return _LockSession_( session );

		MatchmakingMessages.ExchangingMatchInfo();
		bool prematchInfoSent = false;
		bool opponentInfoReceived = false;
		bool delayingStart = false;
		var startDelaying = Platform.universalTime;
		var start = Platform.universalTime;
		bool timedOut = false;
		// Each frame it stops on a failed or lost connection or a departed member. Once connected,
		// it sends its own info once and polls for the opponent's until both are done.
		while( Loop() ) {
			var ntwStatus = NetplayConnection._.status;
			if( ntwStatus == NetplayConnection.ConnectionStatus.ConnectionFailed ||
				ntwStatus == NetplayConnection.ConnectionStatus.CouldNotConnect ||
				ntwStatus == NetplayConnection.ConnectionStatus.CouldNotStart ||
				ntwStatus == NetplayConnection.ConnectionStatus.Disconnected
				) {
				AddBadSession( session );
				FailConnection();
				yield break;
			}
			if( session.membersCount < 2 ) {
				AddBadSession( session );
				FailConnection();
				yield break;
			}
			if( NetplayConnection._.connected ) {
				// The 45-second limit counts from the start of the exchange and is checked only
				// while connected and before both infos are done.
				timedOut = Platform.universalTime > ( start + 45 );
				try {
					if( !prematchInfoSent )
						prematchInfoSent = SendPrematchInfo();
					if( !opponentInfoReceived )
						opponentInfoReceived = RetrieveOpponentInfo();
				} catch( Exception ex ) {
					AddBadSession( session );
					FailConnection();
					throw ex;
				}

				// After both infos are exchanged it holds for two more seconds with input ignored,
				// then leaves the loop. For example, info completed at t=3 breaks out after t=5.
				if( delayingStart ) { if( Platform.universalTime > ( startDelaying + 2 ) ) break; } else if( prematchInfoSent && opponentInfoReceived != false ) {
					MatchmakingMessages.MatchAboutToStart();
					status = Matchmaking.Status.StartingMatch;
					RankManager.CheckRatingStatus();
					NetManager.myOnlineID = session.GetSelf().memberName;
					NetManager.opponentOnlineID = session.GetOpponent().memberName;
					ProjectGlobals.Input.inputIgnored = true;
					delayingStart = true;
					startDelaying = Platform.universalTime;
				} else if( timedOut ) {
					AddBadSession( session );
					FailConnection();
					yield break;
				}
			}

			yield return null;
		}

		// Succeeded setting up connections, start match
		yield return _StartMatch_( request, session );
	}
	IEnumerable _StartMatch_( Matchmaking.MatchmakingRequest request, Matching.Session session ) {
		// Update status
		status = Matchmaking.Status.StartingMatch;

		// Initialization barrier
		yield return initialised;

		MatchmakingOverlay.Hide( false );

		var isHost = session.isHost;
		// Only the host passes an address argument. matchSeed now holds the host's seed on both
		// sides.
		MatchStarter.StartNetplay( isHost, !isHost ? null : "127.0.0.1", matchSeed );

		yield return _InMatch_( request );
	}
	IEnumerable _InMatch_( Matchmaking.MatchmakingRequest request ) {
		// Input is re-enabled after being ignored during the start delay.
		ProjectGlobals.Input.inputIgnored = false;
		status = Matchmaking.Status.InMatch;

		// Initialization barrier
		yield return initialised;

		// The original request completes only now, with the match running; the loop then idles for
		// the rest of the match.
		CompleteRequest( request );

		while( Loop() ) {
			// In match!
			yield return null;
		}
	}
	IEnumerable _QuitMatch_( Matchmaking.Requests.QuitMatch request ) {
		Requests.Cancel cancel = null;

		bool CancelHandler( ProcMessage m ) {
			cancel = m as Matchmaking.Requests.Cancel;
			// A Cancel during the quit cancels the quit request and takes its place as the
			// processed request, while the cleanup below still runs.
			CancelRequest( request );
			AcceptRequest( cancel );
			return true;
		}

		On( typeof( Matchmaking.Requests.Cancel ), CancelHandler );

		// Initialization barrier
		yield return initialised;

		// Leaves the Matching session only if one is still joined, then closes the connection if
		// it is open.
		if( Matching.inSession )
			yield return _LeaveSession_();

		if( NetplayConnection._.connected ) {
			NetplayConnection._.CloseConnection();
		}

		// Completes whichever request is current: the cancel if one arrived, otherwise the quit.
		if( cancel != null ) {
			// Resume the cancel
			CompleteRequest( cancel );
		} else {
			// Finish the quit match
			CompleteRequest( request );
		}
	}
	IEnumerable _LeaveSession_() {
		// Initialization barrier
		yield return initialised;

		var leaveSession = new Matching.Requests.LeaveSession();
		PostRequest( leaveSession );
		yield return _WaitForCompletion_( leaveSession );

		if( leaveSession.hasError ) { FireError( leaveSession.error ); }
	}
	IEnumerable _LockSession_( Matching.Session session ) {
		// Initialization barrier
		yield return initialised;

		var lockSession = new Matching.Requests.LockSession( session );
		PostRequest( lockSession );
		yield return _WaitForCompletion_( lockSession );

		if( lockSession.hasError ) { FireError( lockSession.error ); }
	}
	#endregion

	Matching.Session RetrieveBestSession() {
		var list = Matching.GetFoundSessionsList();
		// Returns the first found session, in list order, that is neither marked bad nor the
		// current one. Null means none qualify, and callers then create or advertise their own
		// session.
		foreach( var s in list ) {
			if( !CheckBadSession( s ) && !s.Equals( Matching.currentSession ) )
				return s;
		}

		return null;
	}
	/// <summary>
	/// Sessions added here are skipped by RetrieveBestSession; Contains compares them with the
	/// session's Equals.
	/// </summary>
	List<Matching.Session> _badSessions = new List<Matching.Session>();
	public void AddBadSession( Matching.Session session ) {
		_badSessions.Add( session );
	}
	public bool CheckBadSession( Matching.Session session ) {
		return _badSessions.Contains( session );
	}

	#region SessionInfo stuff
	bool SendPrematchInfo() {
		// Packs ranking, team and seed at offsets 0, 4 and 8 in BitConverter's byte order, which
		// RetrieveOpponentInfo reads back at the same offsets.
		var data = new byte[ 12 ];
		BitConverter.GetBytes( RankManager.OwnRanking ).CopyTo( data, 0 );
		BitConverter.GetBytes( ( int )DataManager.netplayTeam ).CopyTo( data, 4 );
		// Both peers take a seed from the clock ticks, truncated to int. Only the host's value
		// survives, because the guest overwrites its own on receipt.
		matchSeed = ( int )DateTime.Now.Ticks;
		BitConverter.GetBytes( matchSeed ).CopyTo( data, 8 );

		NetplayConnection._.Send( NetworkMessageType.PrematchInfo, data, 0, data.Length, true );
		// Always returns true, so the caller sends only once per exchange.
		return true;
	}
	bool RetrieveOpponentInfo() {
		byte[] data;
		data = NetplayConnection._.GetMessage( NetworkMessageType.PrematchInfo );
		// Returns false when no message is waiting, when it is shorter than 12 bytes, or when the
		// team value is not a defined TeamID; the caller then polls again next frame.
		if( data != null ) {
			if( data.Length < 12 ) return false;
			int teamValue = BitConverter.ToInt32( data, 4 );
			if( !Enum.IsDefined( typeof( TeamID ), teamValue ) ) return false;
			RankManager.OpponentRanking = BitConverter.ToInt32( data, 0 );
			int seed = BitConverter.ToInt32( data, 8 );
			TeamID opponentTeamID = ( TeamID )teamValue;
			// The host keeps its own team as home and keeps its own seed. The guest makes the
			// opponent home and adopts the host's seed, so both sides agree.
			if( Matching.isHost ) {
				DataManager.homeTeam = DataManager.netplayTeam;
				DataManager.awayTeam = opponentTeamID;
			} else {
				matchSeed = seed;
				DataManager.homeTeam = opponentTeamID;
				DataManager.awayTeam = DataManager.netplayTeam;
			}
			return true;
		}
		return false;
	}
	#endregion

	#region Object facilities
	const string logFile = "Matchmaking.log";

	/// <summary>
	/// Calls are compiled in only when at least one of the three symbols is defined.
	/// </summary>
	[System.Diagnostics.Conditional( "BUILD_RELEASE" )]
	[System.Diagnostics.Conditional( "BUILD_DEBUG" )]
	[System.Diagnostics.Conditional( "DEBUG_FACILITIES" )]
	public static void Log( string msg ) {
		Debug.Log( msg );
		if( firstLog )
			firstLog = false;
	}
	static bool firstLog = true;
	#endregion
}
