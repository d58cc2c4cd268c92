/*
 * Defines the request types that callers hand to matchmaking, plus the static bookkeeping that
 * pairs each incoming request with the outgoing Matching request it waits on. PresentRequest sends
 * a request as a message to the singleton's process thread. Handlers there call AcceptRequest to
 * make it the processingRequest, and later call CompleteRequest, FailRequest or CancelRequest to
 * settle it and clear that slot. PostRequest separately records the last Matching request in
 * waitingForRequest before passing it on. Both slots are static, so only one request of each kind
 * is tracked, and the guards throw InvalidOperationException when the call order is broken.
 */
using System;

public partial class Matchmaking {
	/// <summary>
	/// Base for every request type below; failures carry a Matching.ErrorCode.
	/// </summary>
	public abstract class MatchmakingRequest : AsyncRequestBase<Matching.ErrorCode> { }

	/// <summary>
	/// Empty marker types; the handler chosen for each one is picked only by its runtime type,
	/// through typeof in the process methods.
	/// </summary>
	public class Requests {

		internal class Startup : MatchmakingRequest { }

		internal class FindMatch : MatchmakingRequest { }

		internal class InviteFriend : MatchmakingRequest { }

		internal class AcceptInvitation : MatchmakingRequest { }

		internal class Cancel : MatchmakingRequest { }

		internal class QuitMatch : MatchmakingRequest { }
	}

	public static void PresentRequest( MatchmakingRequest req ) {
		// Goes through the singleton _, so it must not be called before Awake has assigned it.
		_.SendMessage( _.procThread, req );
	}

	/// <summary>
	/// Passed to MatchStarter.StartNetplay. Both peers set it in SendPrematchInfo, and the guest
	/// then overwrites it with the host's value in RetrieveOpponentInfo.
	/// </summary>
	public int matchSeed { get; set; }
	/// <summary>
	/// Set when accepting an invitation; cleared by searching, inviting and _CancelInternal_.
	/// </summary>
	public bool sessionFromInvite { get; set; }

	/// <summary>
	/// Incoming request currently being served; null means none is accepted.
	/// </summary>
	static Matchmaking.MatchmakingRequest processingRequest = null;
	/// <summary>
	/// Last Matching request posted, kept so that _CancelInternal_ can build a cancel for it.
	/// </summary>
	static AsyncRequestBase<Matching.ErrorCode> waitingForRequest = null;

	static void PostRequest( AsyncRequestBase<Matching.ErrorCode> request ) {
		if( request == null ) throw new System.InvalidOperationException( "Matchmaking - Invalid (null) request to present to Matching." );
		// A Matching Cancel is exempt so it can be posted while the request it targets is still
		// pending.
		if( waitingForRequest != null && waitingForRequest.pending && !( request is Matching.Requests.Cancel ) ) throw new System.InvalidOperationException( "Matchmaking - Can't post a new request while the previous one is still pending. Check your flow of execution" );
		waitingForRequest = request;
		Matching.PostRequest( request );
	}

	static void AcceptRequest( Matchmaking.MatchmakingRequest request ) {
		if( request == null ) throw new System.InvalidOperationException( "Matchmaking - Invalid (null) request to accept." );
		// A settled request may still be referenced here; only a pending one blocks acceptance.
		if( processingRequest != null && processingRequest.pending ) throw new System.InvalidOperationException( "Matchmaking - Can't accept a new request while the current one is still pending. Check your flow of execution" );
		processingRequest = request;
	}

	static void CompleteRequest( Matchmaking.MatchmakingRequest request ) {
		if( request == null ) throw new System.InvalidOperationException( "Matchmaking - Invalid (null) request to complete." );
		// Reference check: only the exact accepted instance can be completed. Clearing the slot
		// afterwards lets the next request be accepted.
		if( request != processingRequest ) throw new System.InvalidOperationException( "Matchmaking - Can't complete a request that is not the currently processed request. Check your flow of execution" );
		processingRequest.Done();
		processingRequest = null;
	}
	static void FailRequest( Matchmaking.MatchmakingRequest request, Matching.ErrorCode error ) {
		if( request == null ) throw new System.InvalidOperationException( "Matchmaking - Invalid (null) request to mark as failed." );
		if( request != processingRequest ) throw new System.InvalidOperationException( "Matchmaking - Can't fail a request that is not the currently processed request. Check your flow of execution" );
		processingRequest.Failed( error );
		processingRequest = null;
	}

	static void CancelPendingRequest() {
		// Does nothing when no request is being processed, so the cancel handler can call it
		// unconditionally.
		if( processingRequest != null )
			CancelRequest( processingRequest );
	}
	static void CancelRequest( Matchmaking.MatchmakingRequest request ) {
		if( request == null ) throw new System.InvalidOperationException( "Matchmaking - Pending request to cancel is invalid (null)" );
		if( request != processingRequest ) throw new System.InvalidOperationException( "Matchmaking - Can't cancel a request that is not the currently processed request. Check your flow of execution" );
		if( request.pending == false ) throw new System.InvalidOperationException( "Matchmaking - Attempt to cancel an already completed request. Check your flow of execution." );
		// A cancel request is never itself cancelled, because it is the request driving the
		// cancellation.
		if( request is Matchmaking.Requests.Cancel ) throw new System.InvalidOperationException( "Matchmaking - Attempt to cancel a cancel request. Welcome to lala land." );
		processingRequest.Cancel();
		processingRequest = null;
	}
}
