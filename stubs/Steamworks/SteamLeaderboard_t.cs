// Stand-in for Steamworks: a leaderboard handle (0 is none).
namespace Steamworks
{
    /// <summary>
    /// Unlike Steamworks.NET, this stub has no explicit conversion back to ulong; read
    /// m_SteamLeaderboard instead.
    /// </summary>
    public struct SteamLeaderboard_t : System.IEquatable<SteamLeaderboard_t>
    {
        public ulong m_SteamLeaderboard;

        public static explicit operator SteamLeaderboard_t(ulong value) => new SteamLeaderboard_t { m_SteamLeaderboard = value };
        public static bool operator ==(SteamLeaderboard_t a, SteamLeaderboard_t b) => a.m_SteamLeaderboard == b.m_SteamLeaderboard;
        public static bool operator !=(SteamLeaderboard_t a, SteamLeaderboard_t b) => a.m_SteamLeaderboard != b.m_SteamLeaderboard;
        public bool Equals(SteamLeaderboard_t other) => m_SteamLeaderboard == other.m_SteamLeaderboard;
        public override bool Equals(object other) => other is SteamLeaderboard_t lb && Equals(lb);
        public override int GetHashCode() => m_SteamLeaderboard.GetHashCode();
        public override string ToString() => m_SteamLeaderboard.ToString();
    }
}
