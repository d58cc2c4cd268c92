// Stand-in for Steamworks: the callback for each achievement a StoreStats unlocked.
namespace Steamworks
{
    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
    }
}
