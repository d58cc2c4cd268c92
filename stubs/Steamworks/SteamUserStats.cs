// Stand-in for Steamworks: leaderboards and achievements, kept in the shared store file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
    /// <summary>
    /// Leaderboards and unlocked achievements live in the shared store file; unlike Steamworks,
    /// boards have no sort method, so a higher score is always better, and score details are never
    /// stored or returned.
    /// </summary>
    public static class SteamUserStats
    {
        static string[] defined;
        static bool statsLoaded;
        static readonly HashSet<string> pending = new HashSet<string>();
        static readonly Dictionary<ulong, LeaderboardEntry_t[]> downloads = new Dictionary<ulong, LeaderboardEntry_t[]>();

        /// <summary>The achievement API names, one a line in the embedded achievements.txt.</summary>
        static string[] Defined
        {
            get
            {
                if (defined == null)
                    using (StreamReader r = new StreamReader(typeof(SteamUserStats).Assembly.GetManifestResourceStream("Steamworks.achievements.txt")))
                        defined = r.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
                return defined;
            }
        }

        static string UserKey => SteamUser.GetSteamID().ToString();

        /// <summary>Finds the board, creating it on first use.</summary>
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            int index = -1;
            SteamStore.Use(s =>
            {
                index = s.Boards.IndexOf(pchLeaderboardName);
                if (index >= 0) return false;
                s.Boards.Add(pchLeaderboardName);
                s.Scores[pchLeaderboardName] = new List<long[]>();
                index = s.Boards.Count - 1;
                return true;
            });
            // Unlike Steamworks, where only FindOrCreateLeaderboard makes a board, an unknown name
            // is created here and m_bLeaderboardFound is always 1.
            return CallbackDispatcher.Complete(new LeaderboardFindResult_t { m_hSteamLeaderboard = (SteamLeaderboard_t)(ulong)(index + 1), m_bLeaderboardFound = 1 });
        }

        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            long user = (long)SteamUser.GetSteamID().m_SteamID;
            string name = SteamFriends.GetPersonaName();
            bool found = false, changed = false;
            SteamStore.Use(s =>
            {
                s.Names[user.ToString()] = name;
                List<long[]> rows = Rows(s, hSteamLeaderboard);
                found = rows != null;
                if (!found) return true;
                int i = rows.FindIndex(r => r[0] == user);
                // Every method except ForceUpdate, None included, keeps the best score, and best
                // always means higher, unlike Steamworks, whose KeepBest follows the board's sort
                // order.
                changed = i < 0 || (eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate ? rows[i][1] != nScore : nScore > rows[i][1]);
                if (changed)
                {
                    if (i >= 0) rows.RemoveAt(i);
                    rows.Add(new long[] { user, nScore });
                }
                return true;
            });
            return CallbackDispatcher.Complete(new LeaderboardScoreUploaded_t { m_bSuccess = (byte)(found ? 1 : 0), m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore, m_bScoreChanged = (byte)(changed ? 1 : 0) });
        }

        /// <summary>
        /// Global: ranks nRangeStart..nRangeEnd (1-based). GlobalAroundUser: offsets from the user's rank, nothing if
        /// the user has no score. Friends: this stand-in has no friend graph, so every user on the board.
        /// </summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            ulong user = SteamUser.GetSteamID().m_SteamID;
            List<long[]> rows = null;
            SteamStore.Use(s => { rows = Rows(s, hSteamLeaderboard); return false; });
            if (rows == null)
                return CallbackDispatcher.Complete(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = hSteamLeaderboard });
            LeaderboardEntry_t[] ranked = rows.OrderByDescending(r => r[1])
                .Select((r, i) => new LeaderboardEntry_t { m_steamIDUser = new CSteamID((ulong)r[0]), m_nGlobalRank = i + 1, m_nScore = (int)r[1] }).ToArray();
            int first = 1, last = ranked.Length;
            if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal)
            {
                first = nRangeStart;
                last = nRangeEnd;
            }
            else if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
            {
                int own = Array.FindIndex(ranked, e => e.m_steamIDUser.m_SteamID == user) + 1;
                first = own == 0 ? 1 : own + nRangeStart;
                last = own == 0 ? 0 : own + nRangeEnd;
            }
            LeaderboardEntry_t[] entries = ranked.Where(e => e.m_nGlobalRank >= first && e.m_nGlobalRank <= last).ToArray();
            ulong handle;
            lock (downloads)
            {
                handle = (ulong)downloads.Count + 1;
                downloads[handle] = entries;
            }
            return CallbackDispatcher.Complete(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_hSteamLeaderboardEntries = (SteamLeaderboardEntries_t)handle, m_cEntryCount = entries.Length });
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            LeaderboardEntry_t[] entries;
            lock (downloads) downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries);
            bool ok = entries != null && index >= 0 && index < entries.Length;
            // pDetails is never written, unlike Steamworks, which copies up to cDetailsMax stored
            // details into it.
            pLeaderboardEntry = ok ? entries[index] : default(LeaderboardEntry_t);
            return ok;
        }

        static List<long[]> Rows(SteamStore s, SteamLeaderboard_t lb)
        {
            ulong i = lb.m_SteamLeaderboard;
            return i >= 1 && i <= (ulong)s.Boards.Count ? s.Scores[s.Boards[(int)i - 1]] : null;
        }

        /// <summary>Achievements answer only once UserStatsReceived_t has been delivered.</summary>
        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.IsSteamRunning()) return false;
            CSteamID user = SteamUser.GetSteamID();
            CallbackDispatcher.Enqueue(() =>
            {
                statsLoaded = true;
                Callback<UserStatsReceived_t>.Dispatch(new UserStatsReceived_t { m_nGameID = SteamUtils.GetAppID().m_AppId, m_eResult = EResult.k_EResultOK, m_steamIDUser = user });
            });
            return true;
        }

        /// <summary>False for an unknown name or before the stats arrived; achieved includes what is set but not yet stored.</summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            if (!statsLoaded || !Defined.Contains(pchName)) return false;
            bool stored = false;
            SteamStore.Use(s => { stored = s.Achievements.TryGetValue(UserKey, out List<string> got) && got.Contains(pchName); return false; });
            lock (pending) pbAchieved = stored || pending.Contains(pchName);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!statsLoaded || !Defined.Contains(pchName)) return false;
            lock (pending) pending.Add(pchName);
            return true;
        }

        /// <summary>Writes the set achievements; UserStatsStored_t and a UserAchievementStored_t per new one follow at RunCallbacks.</summary>
        public static bool StoreStats()
        {
            if (!statsLoaded) return false;
            string[] names;
            lock (pending) { names = pending.ToArray(); pending.Clear(); }
            List<string> added = new List<string>();
            string key = UserKey;
            SteamStore.Use(s =>
            {
                if (!s.Achievements.TryGetValue(key, out List<string> got)) s.Achievements[key] = got = new List<string>();
                foreach (string n in names)
                    if (!got.Contains(n)) { got.Add(n); added.Add(n); }
                return added.Count > 0;
            });
            ulong game = SteamUtils.GetAppID().m_AppId;
            CallbackDispatcher.Post(new UserStatsStored_t { m_nGameID = game, m_eResult = EResult.k_EResultOK });
            foreach (string n in added)
                CallbackDispatcher.Post(new UserAchievementStored_t { m_nGameID = game, m_rgchAchievementName = n });
            return true;
        }
    }
}
