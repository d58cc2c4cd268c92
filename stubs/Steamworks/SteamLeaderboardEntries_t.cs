// Stand-in for Steamworks: the handle of a downloaded set of leaderboard entries.
namespace Steamworks
{
    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;

        public static explicit operator SteamLeaderboardEntries_t(ulong value) => new SteamLeaderboardEntries_t { m_SteamLeaderboardEntries = value };
        public static explicit operator ulong(SteamLeaderboardEntries_t e) => e.m_SteamLeaderboardEntries;
    }
}
