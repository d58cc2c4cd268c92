/*
 * Wraps the lobby service under the Steam user's identity. PostRequest queues requests and, on its
 * first call, creates a persistent Pump whose Update runs Step. Step drains the queue; until a
 * Startup succeeds, every request but Startup and Cancel fails with NotStarted. Creating and
 * joining a session first leave the current one. Once started, it polls at most every 0.2 s to
 * refresh the invitation flag and the current session's members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lobby;
using Steamworks;
using UnityEngine;

/// <summary>
/// The platform lobby layer: sessions and the requests Matchmaking posts to it. Requests are worked
/// through in order each frame, after the frame they are posted in at the latest.
/// </summary>
public static class Matching {
	/// <summary>
	/// Sent on sign-in, search, create and join; a sign-in that answers with a higher number fails
	/// as GameOutOfDate.
	/// </summary>
	const int version = 1;

	// Unknown comes first so that a default (unset) code takes the unknown-error path.
	public enum ErrorCode {
		Unknown, NotStarted, NotConnected, GameOutOfDate, SessionOutOfDate, NotSignedIn, AccountAgeRestricted, AccountUnelligible,
		SessionUnavailable, SessionInvalid, ConnectionFailed, FailedToJoin, SessionCreationFailed,
	}

	public class Session {
		public class Member {
			public ulong userId;
			public string memberName;
		}

		/// <summary>
		/// isHost is true only for sessions this user created; searched and joined ones pass false.
		/// </summary>
		internal Session( LobbySession lobby, bool isHost ) {
			id = lobby.Id;
			this.isHost = isHost;
			SetMembers( lobby );
		}

		public ulong id { get; private set; }
		/// <summary>
		/// Kept live from the lobby while this is the current session.
		/// </summary>
		public int membersCount { get { return members.Count; } }
		public bool isHost { get; private set; }
		/// <summary>
		/// Replaced whole by SetMembers; a null lobby gives an empty list, so membersCount is 0 and
		/// GetSelf and GetOpponent return null.
		/// </summary>
		List<Member> members;

		internal void SetMembers( LobbySession lobby ) {
			members = lobby == null ? new List<Member>() : lobby.Members.ConvertAll( m => new Member { userId = m.Id, memberName = m.Name } );
		}

		public Member GetSelf() { return members.Find( m => m.userId == self ); }
		/// <summary>
		/// The first member whose id is not this user's, or null when this user is alone.
		/// </summary>
		public Member GetOpponent() { return members.Find( m => m.userId != self ); }

		/// <summary>
		/// Sessions are equal by lobby id alone, so a searched session matches the current one with
		/// the same id.
		/// </summary>
		public override bool Equals( object obj ) {
			return obj is Session s && s.id == id;
		}
		public override int GetHashCode() {
			return id.GetHashCode();
		}
	}

	public static class Requests {
		public class Startup : AsyncRequestBase<ErrorCode> { }
		public class SearchForSessions : AsyncRequestBase<ErrorCode> { }
		public class CreatePublicSession : AsyncRequest<Session, ErrorCode> { }
		public class CreatePrivateSession : AsyncRequest<Session, ErrorCode> { }
		public class InviteToSession : AsyncRequestBase<ErrorCode> { }
		public class AcceptInvitation : AsyncRequest<Session, ErrorCode> { }
		public class JoinSession : AsyncRequest<Session, ErrorCode> {
			public JoinSession( Session session ) { this.session = session; }
			public Session session { get; private set; }
		}
		public class LockSession : AsyncRequestBase<ErrorCode> {
			public LockSession( Session session ) { this.session = session; }
			public Session session { get; private set; }
		}
		public class LeaveSession : AsyncRequestBase<ErrorCode> { }
		public class Cancel : AsyncRequestBase<ErrorCode> {
			public Cancel( AsyncRequestBase<ErrorCode> target ) { this.target = target; }
			public AsyncRequestBase<ErrorCode> target { get; private set; }
		}
	}

	public static Session currentSession { get; private set; }
	public static bool inSession { get { return currentSession != null; } }
	public static bool isHost { get { return currentSession != null && currentSession.isHost; } }
	public static bool receivedInvitation { get; private set; }

	/// <summary>
	/// Read from Steam on every use, not cached.
	/// </summary>
	static ulong self { get { return SteamUser.GetSteamID().m_SteamID; } }
	static bool started;
	/// <summary>
	/// Replaced whole by each SearchForSessions.
	/// </summary>
	static List<Session> found = new List<Session>();
	static readonly List<AsyncRequestBase<ErrorCode>> queue = new List<AsyncRequestBase<ErrorCode>>();
	/// <summary>
	/// In Platform.universalTime seconds; the next lobby poll waits until then.
	/// </summary>
	static double nextPoll;

	/// <summary>
	/// Lives on a hidden object that survives scene loads, so requests keep being worked through
	/// across scenes.
	/// </summary>
	class Pump : MonoBehaviour {
		void Update() { Step(); }
	}
	static Pump pump;

	/// <summary>
	/// A Cancel aborts its target at once if that is still waiting; the Cancel itself then leaves
	/// the current session.
	/// </summary>
	public static void PostRequest( AsyncRequestBase<ErrorCode> request ) {
		if( pump == null ) {
			var go = new GameObject( "Matching" );
			UnityEngine.Object.DontDestroyOnLoad( go );
			pump = go.AddComponent<Pump>();
		}
		// Aborting the target here keeps it from running when it is later dequeued, since Step
		// skips requests that are no longer pending.
		if( request is Requests.Cancel c && c.target != null && c.target.pending ) c.target.Cancel();
		queue.Add( request );
	}

	/// <summary>
	/// This platform keeps no error between requests: each request reports its own.
	/// </summary>
	public static void ClearError() { }

	public static IEnumerable<Session> GetFoundSessionsList() { return found; }

	static void Step() {
		while( queue.Count > 0 ) {
			var r = queue[0];
			queue.RemoveAt( 0 );
			// Requests that were already cancelled or finished are dropped without a result.
			if( !r.pending ) continue;
			try {
				if( !started && !( r is Requests.Startup ) && !( r is Requests.Cancel ) ) r.Failed( ErrorCode.NotStarted );
				else Process( r );
			} catch( Exception ex ) when( ex is IOException || ex is UnauthorizedAccessException ) {
				// Only I/O and access errors become NotConnected; any other exception leaves Step.
				r.Failed( ErrorCode.NotConnected );
			}
		}
		// Polls even outside a session, passing 0 as the session id, so invitations are still
		// seen.
		if( started && Platform.universalTime >= nextPoll ) {
			nextPoll = Platform.universalTime + 0.2;
			try {
				var poll = LobbyService.Poll( self, inSession ? currentSession.id : 0 );
				receivedInvitation = poll.invitation != 0;
				if( inSession ) currentSession.SetMembers( poll.session );
			} catch( Exception ex ) when( ex is IOException || ex is UnauthorizedAccessException ) {
				// A failed poll empties the member list, so membersCount drops to 0 until a poll
				// succeeds.
				if( inSession ) currentSession.SetMembers( null );
			}
		}
	}

	static void Process( AsyncRequestBase<ErrorCode> r ) {
		string name = SteamFriends.GetPersonaName();
		switch( r ) {
		case Requests.Startup q:
			// SignIn returns the lobby's version; started is only set when it is not newer than
			// this one.
			if( !SteamManager.Initialized ) q.Failed( ErrorCode.NotSignedIn );
			else if( LobbyService.SignIn( self, name, version ) > version ) q.Failed( ErrorCode.GameOutOfDate );
			else { started = true; q.Done(); }
			break;
		case Requests.SearchForSessions q:
			found = LobbyService.Search( self, version ).ConvertAll( l => new Session( l, false ) );
			q.Done();
			break;
		case Requests.CreatePublicSession:
		case Requests.CreatePrivateSession:
			Leave();
			// The created lobby is public for CreatePublicSession and private for
			// CreatePrivateSession.
			currentSession = new Session( LobbyService.Create( self, name, r is Requests.CreatePublicSession, version ), true );
			( r as AsyncRequest<Session, ErrorCode> ).Done( currentSession );
			break;
		case Requests.InviteToSession q:
			if( !inSession ) q.Failed( ErrorCode.SessionInvalid );
			else if( LobbyService.InviteDialog( currentSession.id ) ) q.Done();
			else q.Cancel();
			break;
		case Requests.AcceptInvitation q:
			// Cleared before taking, so the flag stays false even when no invitation is left; 0
			// means none.
			receivedInvitation = false;
			ulong invitation = LobbyService.TakeInvitation( self );
			if( invitation == 0 ) q.Failed( ErrorCode.SessionInvalid );
			else Join( q, invitation, null );
			break;
		case Requests.JoinSession q:
			Join( q, q.session.id, q.session );
			break;
		case Requests.LockSession q:
			// Locks the session the request names, whether or not it is the current one.
			if( LobbyService.Lock( q.session.id, self ) ) q.Done();
			else q.Failed( ErrorCode.SessionInvalid );
			break;
		case Requests.LeaveSession q:
			Leave();
			q.Done();
			break;
		case Requests.Cancel q:
			// The target was already aborted in PostRequest; here only the current session is
			// left.
			Leave();
			q.Done();
			break;
		}
	}

	/// <summary>
	/// The session joined is the one asked for, when the caller has it.
	/// </summary>
	static void Join( AsyncRequest<Session, ErrorCode> q, ulong id, Session session ) {
		Leave();
		switch( LobbyService.Join( id, self, SteamFriends.GetPersonaName(), version ) ) {
		case LobbyService.JoinResult.Joined:
			// Polls once right after joining so the member list is filled before the request
			// completes.
			var lobby = LobbyService.Poll( self, id ).session;
			// A joined session is never marked as host.
			currentSession = session ?? new Session( lobby, false );
			currentSession.SetMembers( lobby );
			q.Done( currentSession );
			break;
		case LobbyService.JoinResult.OtherVersion: q.Failed( ErrorCode.SessionOutOfDate ); break;
		case LobbyService.JoinResult.AlreadyMember: q.Failed( ErrorCode.FailedToJoin ); break;
		default: q.Failed( ErrorCode.SessionUnavailable ); break;
		}
	}

	static void Leave() {
		// No-op outside a session, so create and join can call it unconditionally.
		if( !inSession ) return;
		LobbyService.Leave( currentSession.id, self );
		currentSession = null;
	}
}
