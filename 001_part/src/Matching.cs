using System;
using System.Collections.Generic;

/// <summary>
/// The platform lobby layer: sessions and the requests Matchmaking posts to it.
/// </summary>
public static class Matching {
	// Unknown comes first so that a default (unset) code takes the unknown-error path.
	public enum ErrorCode {
		Unknown, NotStarted, NotConnected, GameOutOfDate, SessionOutOfDate, NotSignedIn, AccountAgeRestricted, AccountUnelligible,
		SessionUnavailable, SessionInvalid, ConnectionFailed, FailedToJoin, SessionCreationFailed,
	}

	public class Session {
		public class Member {
			public string memberName;
		}

		public ulong id { get; private set; }
		public int membersCount { get; private set; }
		public bool isHost { get; private set; }

		public Member GetSelf() { throw new NotImplementedException( "#8" ); }
		public Member GetOpponent() { throw new NotImplementedException( "#8" ); }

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
	public static bool inSession { get; private set; }
	public static bool isHost { get; private set; }
	public static bool receivedInvitation { get; private set; }

	public static void PostRequest( AsyncRequestBase<ErrorCode> request ) { throw new NotImplementedException( "#8" ); }
	public static void ClearError() { throw new NotImplementedException( "#8" ); }
	public static IEnumerable<Session> GetFoundSessionsList() { throw new NotImplementedException( "#8" ); }
}
