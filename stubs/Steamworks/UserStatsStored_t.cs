// Stand-in for Steamworks: the callback answering StoreStats.
namespace Steamworks
{
    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }
}
