using System;

public class MatchmakingOverlay : OverlayBehaviour {
	public static MatchmakingOverlay _;

	public static new void Hide( bool instant ) { throw new NotImplementedException( "#8" ); }
}
