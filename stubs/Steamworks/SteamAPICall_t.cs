// Stand-in for Steamworks: the handle of an asynchronous call, answered through CallResult.
namespace Steamworks
{
    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;

        public static explicit operator SteamAPICall_t(ulong value) => new SteamAPICall_t { m_SteamAPICall = value };
        public static explicit operator ulong(SteamAPICall_t call) => call.m_SteamAPICall;
    }
}
