// Stand-in for Steamworks: the answer to UploadLeaderboardScore.
namespace Steamworks
{
    public struct LeaderboardScoreUploaded_t
    {
        public byte m_bSuccess;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public int m_nScore;
        public byte m_bScoreChanged;
    }
}
