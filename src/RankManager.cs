/*
 * Keeps each Steam user's rating on disk and mirrors the current user's rating to a Steam
 * leaderboard. Ratings, last-match times and match status live in three dictionaries keyed by
 * Steam ID, saved to a line-based text file in the persistent data path. Initialize creates these
 * dictionaries, so EnsureInitialized must run before any other member. After a match,
 * UpdateRanking rates both sides, uploads the own rating unless it is Sunday or a weekly reset is
 * due, stamps the time and saves. CheckRatingStatus applies due weekly resets and the penalty for
 * a previous match left with status 1. Leaderboard downloads come back through Steam call results
 * and reach subscribers through the rank property setters.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using System.IO;
using UnityEngine;
using Steamworks;
using System.Collections;



public static class RankManager
{
    
    /// <summary>
    /// Rating per Steam ID, created at DefaultRanking on first read of OwnRanking.
    /// </summary>
    static Dictionary<CSteamID,int> localRatings;
    /// <summary>
    /// Whole seconds after epoch of the user's last UpdateRanking; -1 means no match since a
    /// default or reset rating, which turns off reset checks.
    /// </summary>
    static Dictionary<CSteamID,int> localTime;
    /// <summary>
    /// Netplay status per user; a value of 1 found by Ranking_CheckTermination is treated as a hard
    /// quit.
    /// </summary>
    static Dictionary<CSteamID,int> localStatus;

    
    /// <summary>
    /// Every per-user dictionary access is keyed by the signed-in Steam user, so switching accounts
    /// switches the data in use.
    /// </summary>
    static CSteamID currentRankingID { get { return SteamUser.GetSteamID(); } }

    /// <summary>
    /// Sunday by Steam server time converted to UTC; on that day nothing is uploaded and no reset
    /// is reported.
    /// </summary>
    static bool CheckForFunDay()
    {
        DateTime networkDateTime = new DateTime(GetNetworkTime(),DateTimeKind.Utc);
        return networkDateTime.DayOfWeek == System.DayOfWeek.Sunday;
    }

    /// <summary>
    /// Reports whether dt1 falls before Monday 00:00 of dt2's week.
    /// </summary>
    static bool CheckForReset( DateTime dt1, DateTime dt2 )
    {
        if (CheckForFunDay()) { return false; }

        // since we would like our week to start on Monday 00:00:00 instead of Sunday
        long mondaySubtractionTicks = ((((int) dt2.DayOfWeek) - 1)*24*60*60 + (int) dt2.TimeOfDay.TotalSeconds) * TimeSpan.TicksPerSecond;
        
        // This DateTime has Unspecified kind, so the test below compares raw ticks; dt1 and dt2
        // must both be on the same UTC-based tick scale.
        DateTime weekStart = new DateTime (dt2.Ticks - mondaySubtractionTicks);

        Debug.Log ($"$$$$ ---- {dt1} ---- {dt2} ---- {weekStart}");

        return (dt1.Ticks < weekStart.Ticks);

    }

    /// <summary>
    /// A stored time of -1 or none at all never triggers a reset.
    /// </summary>
    static public bool CheckForReset()
    {
        if (CheckForFunDay()) { return false; }
        if (!localTime.ContainsKey(currentRankingID)) { return false; }
        if (localTime[currentRankingID] < 0) { return false; }

        DateTime networkDateTime = new DateTime(GetNetworkTime(),DateTimeKind.Utc);
        // Turns stored seconds back into ticks: 86400 stored gives epoch plus one day.
        DateTime prevDateTime = new DateTime(localTime[currentRankingID]*TimeSpan.TicksPerSecond + epoch);

        return CheckForReset(prevDateTime,networkDateTime);
    }

    /// <summary>
    /// Returns true only when a weekly reset was applied, and changes nothing before
    /// initialization. Users with no stored rating are left alone.
    /// </summary>
    static public bool  CheckRatingStatus()
    {

        if (!Initialized) {
            return false;
        }

        bool resetOccured = false;

        if (localRatings.ContainsKey (currentRankingID)) {

            // A rating with no time is treated as never submitted, so -1 is stored and no reset
            // test runs.
            if (!localTime.ContainsKey (currentRankingID)) {
                localTime [currentRankingID] = -1;
            }

            if (localTime [currentRankingID] < 0) {
                Debug.Log ("$$$$ DEFAULT RATING");
            } else {
                if (CheckForReset ()) {
                    Debug.Log ("$$$$ RESET RANKING");

                    ResetRating ();
                    resetOccured = true;
                }
            }

            // Runs whether or not a reset happened; it also clears the status and saves the file.
            Ranking_CheckTermination ();
        } else {
            Debug.Log ("$$$$ NO RATING");
        }

        return resetOccured;
    }


    /// <summary>
    /// Set only in OnLeaderboardFound; until then each EnsureInitialized call runs Initialize
    /// again, recreating the dictionaries and reloading the file.
    /// </summary>
    static public bool Initialized { get; private set; }

    static public void EnsureInitialized()
    {
        if (!Initialized) {
            Initialize ();
        }
    }

    /// <summary>
    /// Reading for an unknown user stores and returns 0. Neither accessor saves; SaveLocalData
    /// persists the value.
    /// </summary>
    static public int netplayStatus
    {
        get
        {
            if (!localStatus.ContainsKey (currentRankingID)) {
                int val = 0;
                localStatus [currentRankingID] = val;
                return val;
            } else {
                return localStatus [currentRankingID];    
            }
        }
        set
        {
            localStatus [currentRankingID] = value;
        }
    }

    /// <summary>
    /// Writes the magic line, then four lines per user: Steam ID, rating, time, status. Keys come
    /// from localRatings and are looked up in localTime and localStatus, so every rated user needs
    /// entries in both, or the indexer throws.
    /// </summary>
    static string SerialiseLocalData()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine(magic);

        foreach (CSteamID key in localRatings.Keys)
        {
            Debug.Log("$$$$ >" + key.ToString() + " " + localRatings[key] + " " + localTime[key] + " " + localStatus[key]);
            sb.AppendLine(key.ToString());
            sb.AppendLine(localRatings[key].ToString());
            sb.AppendLine(localTime[key].ToString());
            sb.AppendLine(localStatus[key].ToString());
        }
        
        return sb.ToString();
    }

    /// <summary>
    /// Reads the format written by SerialiseLocalData. All three dictionaries are cleared first, so
    /// a file whose first line is not the magic string leaves them empty.
    /// </summary>
    static void DeserialiseLocalData(string s)
    {
        int phase = 0;
        CSteamID scratchKey = new CSteamID ();
        int scratchRating = 0;
        int scratchStatus = 0;
        int scratchTime = 0;

        localRatings.Clear ();
        localTime.Clear ();
        localStatus.Clear ();

        // Splits on CRLF or LF, so files written with either line ending load the same way.
        string[] tokens = s.Split (new[] { "\r\n", "\n" }, StringSplitOptions.None);

        if (tokens [0] != magic) {
            return;
        }
        
        foreach (var token in tokens.Skip(1))
        {
            
            // A token that fails to parse throws out of the loop; entries completed before it stay
            // stored, and LoadLocalData's catch absorbs the exception.
            switch (phase)
            {
                case 0:
                    scratchKey = new CSteamID (UInt64.Parse (token));
                    break;
                case 1:
                    scratchRating = int.Parse (token);
                    break;
                case 2:
                    scratchTime = int.Parse (token);
                    break;
                case 3:
                    scratchStatus = int.Parse (token);
                    break;
                    
            }
            // The phase cycles 0,1,2,3,0; a user is stored only once the status line completes a
            // group of four, so a trailing partial group is dropped.
            phase = (phase + 1) % 4;
            if (phase == 0) {
                localRatings[scratchKey] = scratchRating;
                localTime[scratchKey] = scratchTime;
                localStatus[scratchKey] = scratchStatus;
                Debug.Log("$$$$ <" + scratchKey.ToString() + " " + localRatings[scratchKey] + " " + localTime[scratchKey] + " " + localStatus[scratchKey]);
            }
        }
    }

    /// <summary>
    /// A missing file or any read error is swallowed, leaving the dictionaries as
    /// DeserialiseLocalData left them, empty if the file could not be opened.
    /// </summary>
    static void LoadLocalData()
    {
        try
        {
            string filePath =  Path.Combine(Application.persistentDataPath, "ratingstatus.bin");
            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    DeserialiseLocalData(sr.ReadToEnd());
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Replaces the whole file with the current dictionaries; any exception, including one from
    /// serialising, is ignored.
    /// </summary>
    public static void SaveLocalData()
    {
        try
        {
            string filePath = Path.Combine(Application.persistentDataPath, "ratingstatus.bin");
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.Write(SerialiseLocalData());
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// The call results must be created before Set attaches a handle to them; without Steam none
    /// are created and Initialized stays false.
    /// </summary>
    private static void Initialize()
    {
        
        Debug.Log ("RANK MANAGER Initialize");

        localRatings = new Dictionary<CSteamID, int>();
        localTime = new Dictionary<CSteamID, int>();
        localStatus = new Dictionary<CSteamID, int>();
        LoadLocalData();

        // The opponent's rating is not persisted, so it starts at the default on each
        // initialization.
        OpponentRanking = DefaultRanking;

        if (SteamManager.Initialized)
        {
            m_onLeaderboardFound = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFound);
            m_globalEntriesDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnGlobalEntriesDownloaded);
            m_friendsEntriesDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnFriendsEntriesDownloaded);
            m_onLeaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create(OnScoreUploaded);
            SteamAPICall_t handle = SteamUserStats.FindLeaderboard(boardID);
            m_onLeaderboardFound.Set(handle);
        }

    }

    /// <summary>
    /// Get ranking, returns default if bad.
    /// </summary>
    /// <returns>local ranking</returns>
    public static int GetOwnRankingOrDefault()
    {
        int r = OwnRanking;
        // Only negative values are replaced; zero is kept.
        if (r < 0) { r = DefaultRanking; }
        return r;
    }

    /// <summary>
    /// Get opponent's ranking, returns default if bad.
    /// </summary>
    /// <returns>opponent's ranking</returns>
    public static int GetOpponentRankingOrDefault()
    {
        int r = OpponentRanking;
        if (r < 0) { r = DefaultRanking; }
        return r;
    }

    /// <summary>
    /// Set and get the local ranking.
    /// </summary>
    public static int OwnRanking { 
        // The first read for a user stores DefaultRanking in memory only; nothing is saved until
        // SaveLocalData runs.
        get { 
            if (!localRatings.ContainsKey(currentRankingID)) {
                int val = DefaultRanking;
                localRatings [currentRankingID] = val;
                return val;
            } else {
                return localRatings [currentRankingID];    
            }
        } 
        set
        {
            localRatings [currentRankingID] = value;
        }
    }

    /// <summary>
    /// Set and get the opponent's ranking.
    /// </summary>
		public static int OpponentRanking { get; set;}

    /// <summary>
    /// Get notified when the local ranking has been updated from the server.
    /// </summary>
    public static Action<RankModel> OwnRankUpdated { get; set; }

    private static RankModel _ownRank;
    /// <summary>
    /// Subscribers are notified on every set, null included, unlike the friends and global setters.
    /// </summary>
    public static RankModel OwnRank { 
        get { return _ownRank; }
        set { 
            _ownRank = value;
            if (OwnRankUpdated != null) {
                OwnRankUpdated (value);
            }
        }
    }

    /// <summary>
    /// Get notified when the friends rankings has been updated from the server.
    /// </summary>
    public static Action<RankModel[]> FriendsRankUpdated { get; set; }

    private static RankModel[] _friendsRanks;
    public static RankModel[] FriendsRanks { 
        get { return _friendsRanks; }
        set { 
            _friendsRanks = value;
            // A null value clears the stored array without notifying, so subscribers hear nothing
            // when a download fails or no leaderboard handle exists.
            if (FriendsRankUpdated != null && value != null) {
                FriendsRankUpdated (value);
            }
        }
    }

    /// <summary>
    /// Get notified when the global rankings has been updated from the server.
    /// </summary>
    public static Action<RankModel[]> GlobalRankUpdated { get; set; }

    private static RankModel[] _globalRanks;
    public static RankModel[] GlobalRanks { 
        get { return _globalRanks; }
        set { 
            _globalRanks = value;
            if (GlobalRankUpdated != null && value != null) {
                GlobalRankUpdated (_globalRanks);
            }
        }
    }

    /// <summary>
    /// Results arrive in OnGlobalEntriesDownloaded. Without a leaderboard handle (lookup failed or
    /// still pending) GlobalRanks is cleared instead.
    /// </summary>
    public static void RequestTopRanks(int count = 40)
    {
        Debug.Log("Requesting top " + count + " ranks");
        if (m_leaderboard != default(SteamLeaderboard_t)) {
            SteamAPICall_t t = SteamUserStats.DownloadLeaderboardEntries(m_leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0, count);
            m_globalEntriesDownloaded.Set(t);
        } else {
            GlobalRanks = null;
        }
    }

    public static void RequestSurroundingRank(int gap = 20)
    {
        if (m_leaderboard != default(SteamLeaderboard_t)) {
            // A gap of 20 asks for entries from 20 above to 20 below the user; this shares one
            // call result with RequestTopRanks, and both fill GlobalRanks.
            SteamAPICall_t t = SteamUserStats.DownloadLeaderboardEntries(m_leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, -gap, gap);
            m_globalEntriesDownloaded.Set(t);
        } else {
            GlobalRanks = null;
        }
    }

    public static void RequestFriendsRanks()
    {
        if (m_leaderboard != default(SteamLeaderboard_t)) {
            // DefaultRanking is passed as the range end here.
            SteamAPICall_t t = SteamUserStats.DownloadLeaderboardEntries(m_leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 0, DefaultRanking);
            m_friendsEntriesDownloaded.Set(t);
        } else {
            FriendsRanks = null;
        }
    }

    /// <summary>
    /// Setting the time to -1 keeps CheckForReset from firing again until the next match stores a
    /// time.
    /// </summary>
    static void ResetRating ()
    {
        localTime[currentRankingID] = -1;
        localRatings[currentRankingID] = DefaultRanking;
        SaveLocalData();
    }


    /// <summary>
    /// Rates both players, then uploads the own rating unless it is Sunday or a weekly reset is
    /// due. A due reset only blocks the upload here; the rating itself is not reset.
    /// </summary>
    public static void UpdateRanking(int ownScore, int opponentScore) {
        int[] ranking = ComputeRanking (OwnRanking, OpponentRanking, ownScore, opponentScore);
        OwnRanking = ranking [0];
        OpponentRanking = ranking [1];

        if (!CheckForFunDay ()) {
            if (!CheckForReset ()) {
                Debug.Log ("$$$$ Can submit (no reset)");
                // RegisterScore returns true once the upload is queued; the real result is known
                // only in OnScoreUploaded.
                if (RegisterScore(OwnRanking)) {
                    Debug.Log ("$$$$ submit successful " + OwnRanking);
                } else {
                    Debug.Log ("$$$$ **** submit failed " + OwnRanking);

                }	
            } else {
                Debug.Log ("$$$$ **** RESET OCCURED, NOT SUBMITTED");
            }


        } else {
            Debug.Log ("$$$$ **** FUN DAY!");
        }
            
        // The time is stored after the reset test, so that test compares against the previous
        // match, not this one.
        localTime [currentRankingID] = (int) ((GetNetworkTime () - epoch) / TimeSpan.TicksPerSecond);

        SaveLocalData ();
    }

    /// <summary>
    /// Returns the new ratings for player 1 (r1, score s1) and player 2. Example: r1=r2=1000, s1=3,
    /// s2=1 gives p1=13, p2=1, x=12, m=10, so 1120 and 880; the +50 win bonus makes 1170 and 880.
    /// </summary>
    static int[] ComputeRanking(int r1, int r2, int s1, int s2)
    {
        Debug.Log ($"$$$$   RATING:    {r1} {r2} {s1} {s2}");

        // The higher score earns 10 extra points; on a tie neither side does.
        int p1 = s1 + (s1 <= s2 ? 0 : 10);
        int p2 = s2 + (s2 <= s1 ? 0 : 10);


        Debug.Log ($"$$$$   P1, P2:    {p1} {p2}");
        int x = p1 - p2;
        // Works out to (500 minus the winner's rating lead) / 50: r1=1200 beating r2=1000 gives
        // m=6, and a lead of 500 or more gives m=0, leaving only the bonus.
        float m = Mathf.Max (0, (500 + (r1 - r2) * (p1 >= p2 ? -1 : 1)) / 50f);

        Debug.Log ($"$$$$   m:    {m}");
        // The float result is truncated toward zero and floored at 0 before any bonus is added.
        int nr1 = (int) Mathf.Max (0, r1 + m * x);
        int nr2 = (int) Mathf.Max (0, r2 - m * x);

        Debug.Log ($"$$$$      NEW RATINGS (pre):    {nr1}, {nr2}");
        // Bonuses come after the clamp: a draw gives both +20 (x is 0, so nothing else changes), a
        // win gives the winner +50.
        if (s1 == s2) {
            nr1 += 20;
            nr2 += 20;
        } else if (s1 > s2) {
            nr1 += 50;
        } else {
            nr2 += 50;
        }

        Debug.Log ($"$$$$      NEW RATINGS:    {nr1}, {nr2}");
        return new[]{nr1, nr2};
    }

    /// <summary>
    /// Status 1 means the previous match was not finished normally: the rating drops by 200,
    /// floored at 0 (150 becomes 0). The status is always cleared and the file saved.
    /// </summary>
    static void Ranking_CheckTermination()
    {
        if (netplayStatus == 1)
        {
            Debug.Log ("$$$$ RANK MANAGER: PREVIOUS MATCH HARD QUIT");

            OwnRanking = Mathf.Max (OwnRanking - 200, 0);

            Debug.Log ("$$$$ RANK MANAGER: NEW RATING = " + OwnRanking);		
        }

        netplayStatus = 0;

        SaveLocalData ();
    }

    /// <summary>
    /// Changes the in-memory rating only; nothing is saved.
    /// </summary>
    static void SyncRanking(int newScore)
    {
        OwnRanking = newScore;
    }

    static bool RegisterScore(int score)
    {
        // ForceUpdate makes the leaderboard take this score even if it is lower than the stored
        // one.
        SteamAPICall_t t = SteamUserStats.UploadLeaderboardScore(m_leaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, score, null, 0);
        m_onLeaderboardScoreUploaded.Set(t);
        return true;
    }

    /// <summary>
    /// Initialized becomes true whether or not the board was found; on failure m_leaderboard stays
    /// default and the request methods clear their results.
    /// </summary>
    private static void OnLeaderboardFound(LeaderboardFindResult_t callback, bool IOfailure)
    {
        if (callback.m_bLeaderboardFound != 0 && !IOfailure)
        {
            m_leaderboard = callback.m_hSteamLeaderboard;
        }
        else
        {
            Debug.LogError("Leaderboard does not exist!");
        }
        Initialized = true;
    }

    private static void OnGlobalEntriesDownloaded(LeaderboardScoresDownloaded_t callback, bool IOfailure)
    {
        GlobalRanks = OnEntriesDownloaded(callback, IOfailure);
    }

    private static void OnFriendsEntriesDownloaded(LeaderboardScoresDownloaded_t callback, bool IOfailure)
    {
        FriendsRanks = OnEntriesDownloaded(callback, IOfailure);
    }

    /// <summary>
    /// On I/O failure this returns null, which leaves subscribers unnotified. Otherwise it returns
    /// one RankModel per entry, read by index from the downloaded handle; zero entries give an
    /// empty array, which does notify.
    /// </summary>
    private static RankModel[] OnEntriesDownloaded(LeaderboardScoresDownloaded_t callback, bool IOfailure)
    {
        if (IOfailure)
        {
            return null;
        }

        RankModel[] rankModels = new RankModel[callback.m_cEntryCount];

        for (int i = 0; i < callback.m_cEntryCount; i++)
        {
            LeaderboardEntry_t leaderboardEntry;
            SteamUserStats.GetDownloadedLeaderboardEntry(callback.m_hSteamLeaderboardEntries, i, out leaderboardEntry, null, 0);
            rankModels[i] = new RankModel(leaderboardEntry);
        }

        return rankModels;
    }

    /// <summary>
    /// Failure is only logged; the rating is already in the local file from UpdateRanking's save.
    /// </summary>
    private static void OnScoreUploaded(LeaderboardScoreUploaded_t callback, bool IOfailure)
    {
        if (callback.m_bSuccess != 1 || IOfailure)
        {
            Debug.LogError("Failed to upload score to leaderboard. It is kept locally and should be uploaded again later.");
        }
    }

    public static void GetAvatarsForGlobal()
    {
        GetAvatars(GlobalRanks);
    }

    public static void GetAvatarsForFriends()
    {
        GetAvatars(FriendsRanks);
    }

    /// <summary>
    /// Unity runs a coroutine up to its first yield inside StartCoroutine, and RequestAvatars has
    /// none before yield break, so the whole loop finishes before this returns.
    /// </summary>
    static void GetAvatars(RankModel[] targets)
    {
        if (_searchingAvatars) { return; }

        // Cleared here so that a stop request from an earlier search does not end this one at
        // once.
        stopSearch = false;
        _searchAvatarCoroutine = Factotum.instance.StartCoroutine(RequestAvatars(targets));
    }

    public static void CancelGetAvatars()
    {
        _searchingAvatars = false;
        Factotum.instance.StopCoroutine(_searchAvatarCoroutine);
    }

    /// <summary>
    /// Entries that already have an avatar are skipped. stopSearch is tested after each request, so
    /// setting it still allows the current request to finish.
    /// </summary>
    static IEnumerator RequestAvatars(RankModel[] targets)
    {
        _searchingAvatars = true;

        if (targets != null)
        {
            for (int i = 0; i < targets.Length; i++)
            {
                if (!targets[i].missingAvatar) { continue; }

                targets[i].RequestAvatar();
                if (stopSearch) { break; }
            }
        }

        _searchingAvatars = false;
        yield break;
    }

    /// <summary>
    /// Steam server time passed through SystemUtils into DateTime ticks; every Sunday and week test
    /// uses this clock, not the device clock.
    /// </summary>
    static long GetNetworkTime()
    {
        return SystemUtils.ConvertFromPSTSecondsToUTCTicks( SteamUtils.GetServerRealTime()).Ticks;
    }       

    const string boardID = "Main_board_prod";

    static SteamLeaderboard_t m_leaderboard;
    static CallResult<LeaderboardFindResult_t> m_onLeaderboardFound;
    static CallResult<LeaderboardScoresDownloaded_t> m_globalEntriesDownloaded;
    static CallResult<LeaderboardScoresDownloaded_t> m_friendsEntriesDownloaded;
    static CallResult<LeaderboardScoreUploaded_t> m_onLeaderboardScoreUploaded;

    public const int DefaultRanking = 1000;
    /// <summary>
    /// Tick offset that the seconds in localTime count from, so those values fit in an int.
    /// </summary>
    public const long epoch = 636188256000000000L;

    /// <summary>
    /// Must be the file's first line, or no data is loaded.
    /// </summary>
    const string magic = "MAGICjdsahgjahk7895739q485wjk98gng5845-0012";
    /// <summary>
    /// Public flag that ends the avatar loop after the current request.
    /// </summary>
    public static bool stopSearch;
    static bool _searchingAvatars;
    static Coroutine _searchAvatarCoroutine;


}
