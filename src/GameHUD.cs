/*
 * Drives the in-match overlay: scores, clock, team names, tactics, direction arrows, possessor or
 * commentary line, shootout tallies, ping and matchmaking status. A single instance registers
 * itself in Awake. FirstUpdate runs InitHUD, which lays out the elements and fills them from
 * DataManager, Game.Captain and Game.Referee. StepUpdate then polls the same sources every step,
 * keeps the last shown values in fields, and rewrites text only when a value differs.
 * Global._.GUIMode decides whether a step updates the HUD or is handed to EndTimeScreen; the Show*
 * methods switch that flag and the `hidden` state that UpdateClockTime consults.
 */
using UnityEngine;

using System;

public class GameHUD : MonoBehaviour
{
	/// <summary>
	/// Static singleton set in Awake; a second instance makes Awake throw.
	/// </summary>
	public static GameHUD _;

	public CanvasGroup HUDGroup;

	[Space(5.0f)]
	public HUDElement homeScore;

	public HUDElement homeTactic;
	public GameObject homeTacticFeedback;
	public HUDElement homeName;
	public HUDElement homeArrow;
	public HUDElement homeFlag;
	public HUDElement homeCode;
	public HUDElement homeShootoutProgress;

	[Space(5.0f)]
	public HUDElement awayScore;

	public GameObject awayTacticFeedback;
	public HUDElement awayTactic;
	public HUDElement awayName;
	public HUDElement awayArrow;
	public HUDElement awayFlag;
	public HUDElement awayCode;
	public HUDElement awayShootoutProgress;

	[Space(5.0f)]
	public HUDElement possessor;
	public HUDElement commentary;

	[Space(5.0f)]
	public HUDElement netInfo;
	public HUDElement netInfo2;
	public HUDElement netInfo3;
	public HUDElement netInfo4;

	[Space(5.0f)]
	public HUDElement matchMakingStatus;
	public HUDElement matchMakingSpinner;
	public HUDElement matchMakingBeacon;

	[Space(5.0f)]
	public HUDElement clockMinutes;
	public HUDElement clockSeconds;
	public HUDElement injuryTime;

	/// <summary>
	/// Shootout label is scored / attempted, e.g. three goals from four kicks shows "3 / 4".
	/// </summary>
	const string shootoutProgressFormat = "{0} / {1}";

	/// <summary>
	/// True after ShowHUD(false); UpdateClockTime reads it so clock elements it switches on stay
	/// off while the HUD is hidden.
	/// </summary>
	public bool hidden { get; private set; }

	/// <summary>
	/// Each number label has its own reused builder, cleared by setting builder.Length to 0 before
	/// every write.
	/// </summary>
	StringBuilderX clockSB = new StringBuilderX (128);

	StringBuilderX homeScoreSB = new StringBuilderX (128);
	/// <summary>
	/// -1 cannot equal a referee score, so the first comparison in StepUpdate always rewrites the
	/// label.
	/// </summary>
	int homeScoreValue = -1;
	bool homeUpward = true;
	StringBuilderX awayScoreSB = new StringBuilderX (128);
	int awayScoreValue = -1;

	/// <summary>
	/// -1 sentinels make the first shootout comparison in StepUpdate rewrite both tallies.
	/// </summary>
	int homeShootoutScore = -1;
	int homeShootoutAttempts = -1;
	int awayShootoutScore = -1;
	int awayShootoutAttempts = -1;

	[Space(5.0f)]
	public HUDElement panel;
	/// <summary>
	/// Added to the panel's offset row to get the text row (h2) in SetGeometry.
	/// </summary>
	public float panelTextYOffset;

	/// <summary>
	/// Last seen friendly-request flags; StepUpdate rebuilds the netplay names only when one of
	/// them changes.
	/// </summary>
	bool prevRequestFriendlyHome;
	TacticID homeTacticID;

	bool prevRequestFriendlyAway;
	TacticID awayTacticID;
	bool awayUpward;
	/// <summary>
	/// Pending message consumed once by StepUpdate; a removal time of -1 means no commentary
	/// override is active.
	/// </summary>
	string overrideCommenteryText;
	float overrideCommenteryRemoveTime = -1.0f;

	/// <summary>
	/// Syncs lastClockSec with the running clock, or 0 without one, so UpdateClockTime skips
	/// rebuilding the clock text until the second changes or it is forced.
	/// </summary>
	public void OnEnable()
	{
		lastClockSec = Game.Clock._ != null ? Game.Clock._.timeSecs : 0;
	}
	/// <summary>
	/// f scales the bar's width: f = 0.5 gives a scale of (25, 12). ResetHUD collapses both bars to
	/// zero.
	/// </summary>
	public void TacticSelectionFeedback(float f, bool home)
	{
		if (home)
		{
			homeTacticFeedback.transform.localScale = new Vector2(f * 50.0f, 12.0f);
		}
		else
		{
			awayTacticFeedback.transform.localScale = new Vector2(f * 50.0f, 12.0f);
		}
	}
	/// <summary>
	/// Removal time is relative to Platform.gameTime: at gameTime 10 with time 3 the override ends
	/// once gameTime passes 13. The text appears on the next StepUpdate.
	/// </summary>
	public void SetCommentaryMessage(string message, float time)
	{
		overrideCommenteryText = message;
		overrideCommenteryRemoveTime = Platform.gameTime + time;
	}
	void Awake()
	{
		if (_ != null)
		{
			throw new Exception("Only one allowed");
		}
		_ = this;
		hidden = false;
	}
	/// <summary>
	/// Lays out every element in a -1..1 space, so width and height are both 2. Home elements sit
	/// at negative x and away elements mirror them at positive x.
	/// </summary>
	public void SetGeometry()
	{
		Vector3 bl = new Vector3(-1.0f, -1.0f, 0.0f);
		Vector3 tr = new Vector3(1.0f, 1.0f, 0.0f);

		float width = tr.x - bl.x;
		float height = tr.y - bl.y;

		// TOP
		float h = bl.y + panel.normalizedSize.y * 0.5f;
		panel.transform.localPosition = new Vector3(0.0f, h, 2.0f);

		// h1 is the row for arrows and flags; h2 is the row for text, shifted by panelTextYOffset.
		float h1 = h + panel.normalizedOffset.y;
		float h2 = h1 + panelTextYOffset;

		clockMinutes.transform.localPosition = new Vector3(0.0f, h2, 1.0f);
		clockSeconds.transform.localPosition = new Vector3(0.0f, h2, 1.0f);
		injuryTime.transform.localPosition = new Vector3(0.0f, h2, 1.0f);
		injuryTime.SetActive(false);

		// With width 2, the scores sit at x = ±0.14, arrows at ±0.18, flags at ±0.24 and codes at
		// ±0.32.
		homeScore.transform.localPosition = new Vector3(-width * 0.07f, h2, 1.0f);
		awayScore.transform.localPosition = new Vector3(+width * 0.07f, h2, 1.0f);
		homeArrow.transform.localPosition = new Vector3(-width * 0.09f, h1, 1.0f);
		awayArrow.transform.localPosition = new Vector3(+width * 0.09f, h1, 1.0f);
		homeFlag.transform.localPosition = new Vector3(-width * 0.12f, h1, 1.0f);
		awayFlag.transform.localPosition = new Vector3(+width * 0.12f, h1, 1.0f);
		homeCode.transform.localPosition = new Vector3(-width * 0.16f, h2, 1.0f);
		awayCode.transform.localPosition = new Vector3(+width * 0.16f, h2, 1.0f);
		// Possessor sits 1.5 panel heights above h1. Commentary shares the slot because StepUpdate
		// keeps only one of the two active.
		possessor.transform.localPosition = new Vector3(0.0f, h1 + panel.normalizedSize.y * 1.5f, 1.0f);
		commentary.transform.localPosition = possessor.transform.localPosition;

		// Shootout tallies sit one panel height above the possessor line.
		homeShootoutProgress.transform.localPosition = new Vector3(-width * 0.06f, possessor.transform.localPosition.y + panel.normalizedSize.y, 1.0f);
		awayShootoutProgress.transform.localPosition = new Vector3(+width * 0.06f, possessor.transform.localPosition.y + panel.normalizedSize.y, 1.0f);

		// Sides
		homeName.transform.localPosition = new Vector3(-width * 0.3f, h2, 1.0f);
		awayName.transform.localPosition = new Vector3(+width * 0.3f, h2, 1.0f);

		netInfo.transform.localPosition = new Vector3(-width * 0.45f, possessor.transform.localPosition.y, 1.0f);
		netInfo2.transform.localPosition = new Vector3(-width * 0.45f, possessor.transform.localPosition.y, 1.0f);
		netInfo3.transform.localPosition = new Vector3(-width * 0.45f, possessor.transform.localPosition.y, 1.0f);
		netInfo4.transform.localPosition = new Vector3(-width * 0.45f, possessor.transform.localPosition.y, 1.0f);

		// Status text sits two beacon widths left of the spinner; the beacon is placed on the
		// spinner.
		matchMakingStatus.transform.localPosition = new Vector3(width * 0.47f - matchMakingBeacon.normalizedSize.x * 2.0f, height * 0.45f, 1.0f);
		matchMakingSpinner.transform.localPosition = new Vector3(width * 0.47f, height * 0.45f, 1.0f);
		matchMakingBeacon.transform.localPosition = matchMakingSpinner.transform.localPosition;

		homeTactic.transform.localPosition = new Vector3(-width * 0.45f, h2, 1.0f);
		awayTactic.transform.localPosition = new Vector3(+width * 0.45f, h2, 1.0f);
		homeTacticFeedback.transform.localPosition = new Vector3(-width * 0.9f, h2, 1.0f);
		awayTacticFeedback.transform.localPosition = new Vector3(+width * 0.9f, h2, 1.0f);
	}
	/// <summary>
	/// Starts empty, so the first StepUpdate with matchmaking on writes the status text.
	/// </summary>
	string matchmakingStatusKey = string.Empty;

	/// <summary>
	/// Writes both team labels for online play. When both sides request friendly status, only the
	/// bare IDs are shown and EndTimeScreen is not updated. Otherwise the host is shown as home and
	/// a guest sees the opponent as home. Each label adds the ranking and a "?" suffix taken from
	/// the friendly flags, and the same values are passed to EndTimeScreen.SetNetplayer.
	/// </summary>
	void SetNetplayInfo()
	{
		string homeStatus = (Game.Captain.home.requestFriendlyStatus ? "?" : string.Empty);
		string awayStatus = (Game.Captain.away.requestFriendlyStatus ? "?" : string.Empty);

		if (Game.Captain.home.requestFriendlyStatus && Game.Captain.away.requestFriendlyStatus)
		{
			if (Configuration.isHost)
			{
				homeName.text = NetManager.myOnlineID;
				awayName.text = NetManager.opponentOnlineID;
			}
			else
			{
				homeName.text = NetManager.opponentOnlineID;
				awayName.text = NetManager.myOnlineID;
			}
		}
		else if (Configuration.isHost)
		{
			homeName.text = NetManager.myOnlineID + " (" + RankManager.GetOwnRankingOrDefault() + homeStatus + ")";
			EndTimeScreen._.SetNetplayer(true, NetManager.myOnlineID, RankManager.GetOwnRankingOrDefault(), homeStatus);

			awayName.text = NetManager.opponentOnlineID + " (" + RankManager.GetOpponentRankingOrDefault() + awayStatus + ")";
			EndTimeScreen._.SetNetplayer(false, NetManager.opponentOnlineID, RankManager.GetOpponentRankingOrDefault(), awayStatus);
		}
		else
		{
			homeName.text = NetManager.opponentOnlineID + " (" + RankManager.GetOpponentRankingOrDefault() + awayStatus + ")";
			EndTimeScreen._.SetNetplayer(true, NetManager.opponentOnlineID, RankManager.GetOpponentRankingOrDefault(), awayStatus);

			awayName.text = NetManager.myOnlineID + " (" + RankManager.GetOwnRankingOrDefault() + homeStatus + ")";
			EndTimeScreen._.SetNetplayer(false, NetManager.myOnlineID, RankManager.GetOwnRankingOrDefault(), homeStatus);
		}
	}
	/// <summary>
	/// Layout comes first, then colours, flags, names, scores, tactics, arrows and shootout state.
	/// A forced clock write and ResetHUD finish the setup.
	/// </summary>
	void InitHUD()
	{
		SetGeometry();

		Color homeColor = DataManager.homeTeamData.color;
		homeScore.color = homeColor;
		homeTactic.color = homeColor;
		homeName.color = homeColor;
		homeArrow.color = homeColor;
		homeFlag.SetAnimationSheet(DataManager.homeTeamData.flag, -1, -1, -1.0f);
		homeFlag.Play();
		homeCode.color = homeColor;
		homeShootoutProgress.color = homeColor;
		// Tallies start hidden; StepUpdate shows them when penaltyShootout differs from
		// wasInShootout.
		homeShootoutProgress.text = string.Format(shootoutProgressFormat, 0, 0);
		homeShootoutProgress.SetActive(false);

		Color awayColor = DataManager.awayTeamData.color;
		awayTactic.color = awayColor;
		awayScore.color = awayColor;
		awayName.color = awayColor;
		awayArrow.color = awayColor;
		awayFlag.SetAnimationSheet(DataManager.awayTeamData.flag, -1, -1, -1.0f);
		awayFlag.Play();
		awayCode.color = awayColor;
		awayShootoutProgress.color = awayColor;
		awayShootoutProgress.text = string.Format(shootoutProgressFormat, 0, 0);
		awayShootoutProgress.SetActive(false);

		possessor.color = DataManager.homeTeamData.color;
		possessor.text = " ";

		homeCode.text = DataManager.homeTeamData.countryCode;
		awayCode.text = DataManager.awayTeamData.countryCode;

		// Offline labels are localized when LocalizationManager exists and otherwise fall back to
		// fixed English text.
		if (Configuration.netPlay)
		{
			SetNetplayInfo();
		}
		else
		{
		    string default_home_text = "Home";
		    // Checks run in order: human first, then a side with no players, and CPU otherwise.
		    if (Game.Captain.home.isHuman)
		        default_home_text = LocalizationManager._ == null ? "Player 1": LocalizationManager._.GetLocalizedText("Player1");
		    else if (Game.Captain.home.noPlayers)
		        default_home_text = LocalizationManager._ == null ? "Goal Keeper": LocalizationManager._.GetLocalizedText("GoalKeeper");
		    else
		        default_home_text = LocalizationManager._ == null ? "CPU": LocalizationManager._.GetLocalizedText("CPU");
		    homeName.text = default_home_text;
		    
		    string default_away_text = "Away";
		    if (Game.Captain.away.isHuman)
		        default_away_text = LocalizationManager._ == null ? "Player 2": LocalizationManager._.GetLocalizedText("Player2");
		    else if (Game.Captain.away.noPlayers)
		        default_away_text = LocalizationManager._ == null ? "Goal Keeper": LocalizationManager._.GetLocalizedText("GoalKeeper");
		    else
		        default_away_text = LocalizationManager._ == null ? "CPU": LocalizationManager._.GetLocalizedText("CPU");
		    awayName.text = default_away_text;
		}

		// Without a referee the -1 cache is left in place, so StepUpdate fills the score once a
		// referee exists.
		if (Game.Referee._ != null)
		{
			homeScoreValue = Game.Referee._.scoreHome;
			homeScoreSB.builder.Length = 0;
			homeScoreSB.AppendNoAlloc((uint)homeScoreValue);
			homeScore.text = homeScoreSB.GetString();
		}
		homeTacticID = Game.Captain.home.tactic.ID;
		homeTactic.text = Game.Captain.home.tactic.name;
		homeUpward = Game.Captain.home.playUpwards;
		// 0° when playing upwards and 180° otherwise. Set directly here, while StepUpdate uses
		// RotateTo on changes.
		homeArrow.transform.rotation = Quaternion.Euler(0.0f, 0.0f, (homeUpward ? 0.0f : 180.0f));

		if (Game.Referee._ != null)
		{
			awayScoreValue = Game.Referee._.scoreAway;
			awayScoreSB.builder.Length = 0;
			awayScoreSB.AppendNoAlloc((uint)awayScoreValue);
			awayScore.text = awayScoreSB.GetString();
		}
		awayTacticID = Game.Captain.away.tactic.ID;
		awayTactic.text = Game.Captain.away.tactic.name;
		awayUpward = Game.Captain.away.playUpwards;
		awayArrow.transform.rotation = Quaternion.Euler (0.0f, 0.0f, (awayUpward ? 0.0f : 180.0f));

		// Tallies are read at setup only if a shootout is already running.
		if (Game.Referee._ != null && Game.Referee._.penaltyShootout)
		{
			homeShootoutScore = Game.Referee._.penaltiesHome;
			homeShootoutAttempts = Game.Referee._.penaltiesAttemptsHome;

			homeShootoutProgress.text = string.Format(shootoutProgressFormat, homeShootoutScore, homeShootoutAttempts);

			awayShootoutScore = Game.Referee._.penaltiesAway;
			awayShootoutAttempts = Game.Referee._.penaltiesAttemptsAway;

			awayShootoutProgress.text = string.Format(shootoutProgressFormat, awayShootoutScore, awayShootoutAttempts);
		}

		// Hidden at setup; StepUpdate only updates their text and colour, and ShowHUD turns them
		// on when matchmaking is configured.
		matchMakingStatus.SetActive(false);
		matchMakingSpinner.SetActive(false);
		matchMakingBeacon.SetActive(false);

		// force skips the same-second check so the clock text is written at setup.
		UpdateClockTime(true);

		ResetHUD();
	}
	/// <summary>
	/// Last clock state shown: 0 normal, -1 additional time, -2 infinite.
	/// </summary>
	int clockStatus;
	void ResetHUD()
	{
		homeTacticFeedback.transform.localScale = Vector2.zero;
		awayTacticFeedback.transform.localScale = Vector2.zero;
	}
	public void FirstUpdate()
	{
		InitHUD();
	}

	Game.Player currentPossessor = null;
	bool wasInShootout;

	int lastClockSec = -1;

	/// <summary>
	/// Per-step refresh. Each section compares a cached value with the live one and rewrites text
	/// only on a change.
	/// </summary>
	public void StepUpdate()
	{
		// A skipped frame changes nothing, not even the netplay or matchmaking checks.
		if (Game.Frame.skipUpdate)
		{
			return;
		}
		if (Configuration.netPlay)
		{
			if (prevRequestFriendlyHome != Game.Captain.home.requestFriendlyStatus ||
			    prevRequestFriendlyAway != Game.Captain.away.requestFriendlyStatus)
			{
				prevRequestFriendlyHome = Game.Captain.home.requestFriendlyStatus;
				prevRequestFriendlyAway = Game.Captain.away.requestFriendlyStatus;

				SetNetplayInfo();
			}
		}

		if ((Configuration.matchmaking) && (matchmakingStatusKey != MatchmakingMessages.primaryInfo.key))
		{
			matchmakingStatusKey = MatchmakingMessages.primaryInfo.key;
			matchMakingStatus.text = LocalizationManager._ == null ? matchmakingStatusKey: LocalizationManager._.GetLocalizedText(matchmakingStatusKey);
			matchMakingStatus.color = MatchmakingMessages.primaryInfo.color;
		}
		// An incoming invitation quits through EndTimeScreen and ends this step before any HUD
		// update.
		if ((Matching.receivedInvitation))
		{
			EndTimeScreen._.Quit();
			return;
		}

		// In GUI mode the HUD is frozen and EndTimeScreen gets the step instead.
		if (!Global._.GUIMode)
		{
			UpdateClockTime();

			if (Game.Referee._ != null)
			{
				if (homeScoreValue != Game.Referee._.scoreHome)
				{
					homeScoreValue = Game.Referee._.scoreHome;
					homeScoreSB.builder.Length = 0;
					homeScoreSB.AppendNoAlloc((uint)homeScoreValue);
					homeScore.text = homeScoreSB.GetString();
				}
				if (awayScoreValue != Game.Referee._.scoreAway)
				{
					awayScoreValue = Game.Referee._.scoreAway;
					awayScoreSB.builder.Length = 0;
					awayScoreSB.AppendNoAlloc((uint)awayScoreValue);
					awayScore.text = awayScoreSB.GetString();
				}
			}

			if (homeTacticID != Game.Captain.home.tactic.ID)
			{
				homeTacticID = Game.Captain.home.tactic.ID;
				homeTactic.text = Game.Captain.home.tactic.name;
			}
			if (awayTacticID != Game.Captain.away.tactic.ID)
			{
				awayTacticID = Game.Captain.away.tactic.ID;
				awayTactic.text = Game.Captain.away.tactic.name;
			}
	
			if (homeUpward != Game.Captain.home.playUpwards)
			{
				homeUpward = Game.Captain.home.playUpwards;
				homeArrow.RotateTo(Quaternion.Euler(0.0f, 0.0f, (homeUpward ? 0.0f : 180.0f)));
			}
			if (awayUpward != Game.Captain.away.playUpwards)
			{
				awayUpward = Game.Captain.away.playUpwards;
				awayArrow.RotateTo(Quaternion.Euler(0.0f, 0.0f, (awayUpward ? 0.0f : 180.0f)));
			}

			// A commentary override takes priority. The possessor label is hidden until the
			// override time passes, then the commentary text is blanked. After that, the possessor
			// label returns only when the possessor next changes.
			Game.Player newPossessor = Game.Master._.currentPossessor;
			bool changePossibleLocal = false;
			Vector3 commentaryLocalPos = possessor.transform.localPosition;
			if (overrideCommenteryRemoveTime > 0.0f)
			{
				possessor.SetActive(false);
				commentary.SetActive(true);
				if (Platform.gameTime > overrideCommenteryRemoveTime)
				{
					overrideCommenteryRemoveTime = -1.0f;
					commentary.text = " ";
					changePossibleLocal = true;
				}
				else if (overrideCommenteryText != null)
				{
					// Setting the text to null makes each message apply once, not every step.
					commentary.text = overrideCommenteryText;
					overrideCommenteryText = null;
					changePossibleLocal = true;
				}
			}
			else
			{
				if (currentPossessor != newPossessor)
				{
					possessor.SetActive(true);
					commentary.SetActive(false);
					currentPossessor = newPossessor;

					// A null possessor still activates the label but keeps its previous text.
					if (null != currentPossessor)
					{
						bool isHomePossessor = currentPossessor.captain == Game.Captain.home;
						possessor.text = currentPossessor.data.fullName;
						possessor.color = isHomePossessor ? DataManager.homeTeamData.color : DataManager.awayTeamData.color;
						changePossibleLocal = true;
					}
				}
			}

			// Puts both labels back at the slot read at the start of this step.
			if (changePossibleLocal)
			{
				possessor.transform.localPosition = commentaryLocalPos;
				commentary.transform.localPosition = commentaryLocalPos;
			}
			DisplayPingOnly();

			if (Game.Referee._ != null)
			{
				if (Game.Referee._.penaltyShootout)
				{
					if (homeShootoutScore != Game.Referee._.penaltiesHome || 
						homeShootoutAttempts != Game.Referee._.penaltiesAttemptsHome)
					{
						homeShootoutScore = Game.Referee._.penaltiesHome;
						homeShootoutAttempts = Game.Referee._.penaltiesAttemptsHome;

						homeShootoutProgress.text = string.Format(shootoutProgressFormat, homeShootoutScore, homeShootoutAttempts);
					}
					if (awayShootoutScore != Game.Referee._.penaltiesAway || 
						awayShootoutAttempts != Game.Referee._.penaltiesAttemptsAway)
					{
						awayShootoutScore = Game.Referee._.penaltiesAway;
						awayShootoutAttempts = Game.Referee._.penaltiesAttemptsAway;

						awayShootoutProgress.text = string.Format(shootoutProgressFormat, awayShootoutScore, awayShootoutAttempts);
					}
				}
				// Visibility changes only on shootout start or end. ShowHUD reads wasInShootout to
				// restore it.
				if (Game.Referee._.penaltyShootout != wasInShootout)
				{
					wasInShootout = Game.Referee._.penaltyShootout;
					homeShootoutProgress.SetActive(Game.Referee._.penaltyShootout);
					awayShootoutProgress.SetActive(Game.Referee._.penaltyShootout);
				}
			}
		}
		else
		{
			EndTimeScreen._.StepUpdate();
		}
	}

	/// <summary>
	/// Shows the clock as minutes:seconds, or a single text for injury time or an infinite clock.
	/// timeSec 125 gives seconds 5, written with AppendNoAllocZeros at width 2, and minutes "2:".
	/// </summary>
	void UpdateClockTime(bool force = false)
	{
		const int ADDITIONAL_TIME = -1;
		const int INFINITE = -2;

		int state = 0;
		int timeSec = 0;
		if (Game.Clock._ != null)
		{
			if (Game.Clock._.infinite)
			{
				state = INFINITE;
			}
			else if (Game.Clock._.inAdditionalTime)
			{
				state = ADDITIONAL_TIME;
			}
			else
			{
				state = 0;
				timeSec = Game.Clock._.timeSecs;
			}
		}

		// Injury and infinite texts are written once per state change; force does not get past
		// this return.
		if (clockStatus == state && state != 0)
			return;

		switch(state)
		{
		case ADDITIONAL_TIME:
			{
				clockMinutes.SetActive(false);
				clockSeconds.SetActive(false);
				injuryTime.SetActive(!hidden);
				injuryTime.text = LocalizationManager._ == null ? "INJURY TIME": LocalizationManager._.GetLocalizedText("InjuryTime");
			}
			break;
		case INFINITE:
			{
				clockMinutes.SetActive(false);
				clockSeconds.SetActive(false);
				injuryTime.SetActive(!hidden);
				injuryTime.text = "∞";
			}
			break;
		default:
			{
				if (timeSec == lastClockSec && !force) //this avoid redundant string generation
					break;
				lastClockSec = timeSec;

				clockSB.builder.Length = 0;
				clockSB.AppendNoAllocZeros((uint)timeSec % 60, 2) ;
				clockSeconds.text = clockSB.GetString();

				clockSB.builder.Length = 0;
				clockSB.AppendNoAlloc((uint)timeSec / 60);
				clockSB.builder.Append(":");
				clockMinutes.text = clockSB.GetString();

				// Elements are switched on only when coming from another state, and stay off if
				// the HUD is hidden.
				if (clockStatus != state)
				{
					clockMinutes.SetActive(!hidden);
					clockSeconds.SetActive(!hidden);
					injuryTime.SetActive(false);
				}
			}
			break;
		}
		clockStatus = state;
	}

	/// <summary>
	/// Returns early when already in the requested state. FastHud, if present, handles visibility;
	/// otherwise the canvas group, its mesh renderers and each element are switched.
	/// </summary>
	public void ShowHUD(bool visible)
	{
		if (hidden != visible)
			return;

		hidden = !visible;

		if (FastHud._ != null) {
			FastHud._.SetVisibility (visible);
		}
		else
		{
			if (HUDGroup != null)
			{
				HUDGroup.alpha = visible ? 1.0f : 0.0f;

				var r = HUDGroup.GetComponentsInChildren<MeshRenderer> ();
				if (r != null)
				{
					for (int i = 0; i < r.Length; i++) {
						r[i].enabled = visible;
					}
				}
			}

			homeScore.SetActive(visible);
			awayScore.SetActive(visible);
			clockMinutes.SetActive(visible);
			clockSeconds.SetActive(visible);
			injuryTime.SetActive(visible);
			possessor.SetActive(visible);
			netInfo.SetActive(visible);
			matchMakingStatus.SetActive(visible && Configuration.matchmaking);
			matchMakingSpinner.SetActive(visible && Configuration.matchmaking);
			matchMakingBeacon.SetActive(visible && Configuration.matchmaking);
			homeTactic.SetActive(visible);
			awayTactic.SetActive(visible);
			homeTacticFeedback.SetActive(visible);
			awayTacticFeedback.SetActive(visible);
			homeName.SetActive(visible);
			awayName.SetActive(visible);
			homeArrow.SetActive(visible);
			awayArrow.SetActive(visible);
			homeFlag.SetActive(visible);
			awayFlag.SetActive(visible);
			homeCode.SetActive(visible);
			awayCode.SetActive(visible);
			// Tallies reappear only if a shootout was running.
			homeShootoutProgress.SetActive(visible && wasInShootout);
			awayShootoutProgress.SetActive(visible && wasInShootout);
			panel.SetActive(visible);
		}

		// On showing, the tactic feedback bars are collapsed and the clock text is forced.
		if (visible)
		{
			ResetHUD();
			UpdateClockTime(true);
		}
	}
	/// <summary>
	/// Sets GUIMode to status. The exit delegate calls exitCallBack, hides the screen and restores
	/// the GUIMode saved before the call. With status false the screen is hidden and GUIMode stays
	/// false.
	/// </summary>
	public void ShowEndTimeScreen(bool status, EndTimeScreen.MessageScreenTypes type, System.Action exitCallBack)
	{
		bool save = Global._.GUIMode;
		Global._.GUIMode = status;

		if (status)
		{
			EndTimeScreen._.Show
			(
				type,
				delegate
				{ 
					if (exitCallBack != null)
					{
						exitCallBack();
					}
					EndTimeScreen._.Hide();
					Global._.GUIMode = save;
				}
			);
		}
		else
		{
			EndTimeScreen._.Hide();
		}
	}
	public void ShowPauseScreen(bool status, Action exitCallBack)
	{
		// Online play uses its own pause screen type.
		EndTimeScreen.MessageScreenTypes type = Configuration.netPlay ? EndTimeScreen.MessageScreenTypes.pauseNetPlay : EndTimeScreen.MessageScreenTypes.pause;
		ShowEndTimeScreen(status, type, exitCallBack);
	}

	/// <summary>
	/// GUIMode is set and the HUD is hidden here; nothing in this method restores them.
	/// </summary>
	public void ShowDisconnectionScreen(string reason)
	{
		Global._.GUIMode = true;
		ShowHUD(false);

		EndTimeScreen._.ShowDisconnection(reason);
	}

	/// <summary>
	/// Any pause is cleared first. For full time in netplay the names are refreshed, so
	/// EndTimeScreen receives the current players. The HUD is hidden while the screen is shown.
	/// </summary>
	public void ShowMatchFlowScreen(bool status, EndTimeScreen.MessageScreenTypes type, System.Action exitCallBack)
	{
		if (Game.Pause.pause)
		{
			Game.Pause.SetImmediate(false);
		}
		else if (Game.Pause.runningPause)
		{
			Game.Pause.SetRunningImmediate(false);
		}

		if (Configuration.netPlay && type == EndTimeScreen.MessageScreenTypes.fullTime)
		{
			SetNetplayInfo();
		}

		ShowHUD( ! status );
		ShowEndTimeScreen(status, type, exitCallBack);
	}

	/// <summary>
	/// 3 dropped of 120 frames gives 2.5; 0 before any frame is registered.
	/// </summary>
	float dropPercentage
	{
		get
		{
			return totalFrames > 0 ? (float)droppedFrames / (float)totalFrames * 100.0f : 0.0f;
		}
	}

	int droppedFrames;
	int totalFrames;
	int bufferFilling;
	int waitingForRemote;
	int otherReason;

	/// <summary>
	/// A false res counts as a dropped frame and also adds to the counter that matches reason. A
	/// reason that matches no known value counts only as a drop.
	/// </summary>
	public void RegisterFrameResolution(bool res, int reason = 0)
	{
		droppedFrames  += res ? 0 : 1;
		totalFrames   += 1;
		bufferFilling  += res  || reason != (int)FrameRegulator.reasons.BUFFER_FILLING       ? 0 : 1;
		waitingForRemote += res || reason != (int)FrameRegulator.reasons.WAITING_FOR_REMOTE ? 0 : 1;
		otherReason      += res || reason != (int)FrameRegulator.reasons.OTHER               ? 0 : 1;
	}

	void DisplayPingOnly()
	{
		if (Configuration.netPlay)
			netInfo.text = string.Format("{0,3} ms", NetplayConnection.ping);
		else
		{
			netInfo.text = string.Empty;
			netInfo.SetActive (false);
		}

		netInfo2.text = string.Empty;
		netInfo2.SetActive (false); 
		netInfo3.text = string.Empty;
		netInfo3.SetActive (false); 
		netInfo4.text = string.Empty;
		netInfo4.SetActive (false); 
	}
}
