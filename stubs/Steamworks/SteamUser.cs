// Stand-in for Steamworks: the signed-in user, whose id the setting STEAM_USER_ID gives.
using System;

namespace Steamworks
{
    public static class SteamUser
    {
        const ulong DefaultId = 76561190000000001UL;

        public static CSteamID GetSteamID()
        {
            ulong id;
            return new CSteamID(ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out id) ? id : DefaultId);
        }
    }
}
