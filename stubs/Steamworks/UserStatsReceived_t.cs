// Stand-in for Steamworks: the callback answering RequestCurrentStats.
namespace Steamworks
{
    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }
}
