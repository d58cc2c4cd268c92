/*
 * Holds the status text shown during matchmaking as three shared Info objects, each with a key and
 * a color. Each setter method overwrites the primary and/or secondary key for one stage or
 * failure, and callers then read the results through the properties. The state is global and the
 * last call wins. No method here changes a color or writes shortInfo.
 */
using UnityEngine;

public static class MatchmakingMessages
{
    public class Info
    {
        /// <summary>
        /// Starts empty, and the setters below overwrite it in place.
        /// </summary>
        public string key = string.Empty;
        /// <summary>
        /// Defaults to white and is never reassigned in this class.
        /// </summary>
        public Color color = Color.white;
    }

    /// <summary>
    /// These are single instances for the life of the program, so any caller holding one sees every
    /// later setter change.
    /// </summary>
    private static Info _primaryInfo = new Info();
    private static Info _secondaryInfo = new Info();
    private static Info _shortInfo = new Info();

    /// <summary>
    /// The property is read-only, but Info's fields are public, so callers can still change key and
    /// color on the returned object.
    /// </summary>
    public static Info primaryInfo
    {
        get
        {
            return _primaryInfo;
        }
    }

    public static Info secondaryInfo
    {
        get
        {
            return _secondaryInfo;
        }
    }

    public static Info shortInfo
    {
        get
        {
            return _shortInfo;
        }
    }

    public static void AccountUpgradeNeeded()
    {
        primaryInfo.key = "PSPlusNeeded";
        secondaryInfo.key = "PSPlusNeededForMultiplayer";
    }

    /// <summary>
    /// When showWaitMsg is false, the secondary key is cleared to empty so an earlier secondary key
    /// does not linger. For example, CheckingInternet(true) followed by CheckingInternet() leaves
    /// the secondary key empty.
    /// </summary>
    public static void CheckingInternet(bool showWaitMsg = false)
    {
        primaryInfo.key = "CheckingInternet";
        secondaryInfo.key = showWaitMsg ? "PleaseWait" : string.Empty;
    }

    public static void ErrorConnectingOpponent()
    {
        primaryInfo.key = "ErrorOccurred";
        secondaryInfo.key = "ErrorConnectingOpponent";
    }
    
    /// <summary>
    /// Uses the same wait-message switch as CheckingInternet.
    /// </summary>
    public static void Cancelling(bool showWaitMsg = false)
    {
        primaryInfo.key = "Cancelling";
        secondaryInfo.key = showWaitMsg ? "PleaseWait" : string.Empty;
    }

    public static void PrepInvite()
    {
        primaryInfo.key = "PrepInvite";
        secondaryInfo.key = "StartingUpConnection";
    }

    public static void SearchingPlayers(bool showWaitMsg = false)
    {
        primaryInfo.key = "SearchingPlayers";
        secondaryInfo.key = showWaitMsg ? "PleaseWait" : string.Empty;
    }

    public static void AcceptingInvitation()
    {
        primaryInfo.key = "AcceptingInvitation";
        secondaryInfo.key = "GettingMatchInfo";
    }

    public static void SessionUnavailable()
    {
        primaryInfo.key = "CantConnectOpponent";
        secondaryInfo.key = "SessionUnavailable";
    }

    public static void NotConnected()
    {
        primaryInfo.key = "NotConnected";
        secondaryInfo.key = "PleaseCheckInternet";
    }

    public static void OutOfDate()
    {
        primaryInfo.key = "OutOfDate";
        secondaryInfo.key = "UpdateNeeded";
    }

    public static void NotSignedIn()
    {
        primaryInfo.key = "NotSignedInPSN";
        secondaryInfo.key = "ConnectAndSignInPSN";
    }

    public static void AgeRestricted()
    {
        primaryInfo.key = "Disconnected";
        secondaryInfo.key = "PSNAgeRestriction";
    }

    public static void CancelTryAgain()
    {
        primaryInfo.key = "ErrorOccurred";
        secondaryInfo.key = "CancelTryAgain";
    }

    public static void SessionJoinedInvalid()
    {
        primaryInfo.key = "InvalidSession";
        secondaryInfo.key = "SessionJoinedInvalid";
    }

    /// <summary>
    /// Differs from SessionJoinedInvalid only in the secondary key.
    /// </summary>
    public static void SessionJoinedInvalidTryAgain()
    {
        primaryInfo.key = "InvalidSession";
        secondaryInfo.key = "SessionJoinedInvalidTryAgain";
    }

    /// <summary>
    /// Only the secondary key changes, so the primary keeps whatever the previous setter left.
    /// After SearchingPlayers, for example, the primary stays "SearchingPlayers".
    /// </summary>
    public static void TryingToJoinSession()
    {
        secondaryInfo.key = "TryingToJoinSession";
    }

    public static void CreatingSession()
    {
        secondaryInfo.key = "CreatingSession";
    }

    public static void CantConnectToRemote()
    {
        primaryInfo.key = "CantConnectOpponent"; 
        secondaryInfo.key = "CantConnectToRemote";
    }

    public static void SelectPlayerToInvite()
    {
        primaryInfo.key = "PrepInvitation";
        secondaryInfo.key = "SelectPlayerToInvite";
    }

    public static void NoOpponentFound()
    {
        primaryInfo.key = "NoOpponentFound";
        secondaryInfo.key = "GoBackSearchAgain";
    }

    public static void WaitingForFriend()
    {
        primaryInfo.key = "WaitingForFriend";
        secondaryInfo.key = "WaitingForFriendToJoin";
    }

    public static void WaitingForOpponent()
    {
        primaryInfo.key = "WaitingForOpponent";
        secondaryInfo.key = "WaitingForOpponentToJoin";
    }

    public static void InvitationCancelled()
    {
        primaryInfo.key = "InvitationCancelled";
        secondaryInfo.key = "NoInvitationSent";
    }

    /// <summary>
    /// Like TryingToJoinSession, this leaves the primary key from the preceding call in place.
    /// </summary>
    public static void ExchangingMatchInfo()
    {
        secondaryInfo.key = "ExchangingMatchInfo";
    }

    /// <summary>
    /// Sets exactly the same pair as ErrorConnectingOpponent.
    /// </summary>
    public static void UnknownErrorOccured()
    {
        primaryInfo.key = "ErrorOccurred";
        secondaryInfo.key = "ErrorConnectingOpponent";
    }

    /// <summary>
    /// Puts "ErrorOccurred" in the secondary slot, whereas CancelTryAgain puts it in the primary
    /// slot.
    /// </summary>
    public static void FailedToJoin()
    {
        primaryInfo.key = "CantConnectOpponent";
        secondaryInfo.key = "ErrorOccurred";
    }

    /// <summary>
    /// Like every other setter, this writes only keys and leaves shortInfo and the colors
    /// untouched.
    /// </summary>
    public static void MatchAboutToStart()
    {
        primaryInfo.key = "SuccessConnect";
        secondaryInfo.key = "MatchWillBegin";
    }
}
