// Stand-in for Steamworks: the answer to FindLeaderboard.
namespace Steamworks
{
    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }
}
