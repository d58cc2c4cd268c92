// Stand-in for Steamworks: one downloaded leaderboard row.
namespace Steamworks
{
    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
    }
}
