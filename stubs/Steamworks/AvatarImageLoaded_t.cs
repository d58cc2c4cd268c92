// Stand-in for Steamworks: the callback telling that a requested avatar image is ready.
namespace Steamworks
{
    public struct AvatarImageLoaded_t
    {
        public CSteamID m_steamID;
        public int m_iImage;
        public int m_iWide;
        public int m_iTall;
    }
}
