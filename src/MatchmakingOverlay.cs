/// <summary>
/// Shows the matchmaking status keys while a search, an invitation or an acceptance runs;
/// Matchmaking hides it when the match starts or the request is cancelled.
/// </summary>
public class MatchmakingOverlay : OverlayBehaviour {
	public static MatchmakingOverlay _;

	public LocalizedText primaryText;
	public LocalizedText secondaryText;

	protected override void Awake() {
		_ = this;
		base.Awake();
	}

	void Update() {
		var status = Matchmaking.status;
		if( !shown && ( status == Matchmaking.Status.FindingMatch || status == Matchmaking.Status.Inviting || status == Matchmaking.Status.AcceptingInvitation ) ) Show();
		if( !shown ) return;
		if( primaryText != null && primaryText.key != MatchmakingMessages.primaryInfo.key ) primaryText.key = MatchmakingMessages.primaryInfo.key;
		if( secondaryText != null && secondaryText.key != MatchmakingMessages.secondaryInfo.key ) secondaryText.key = MatchmakingMessages.secondaryInfo.key;
	}

	public static new void Hide( bool instant ) {
		if( _ != null ) ( ( OverlayBehaviour )_ ).Hide( instant );
	}
}
