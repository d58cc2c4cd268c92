// Stand-in for Steamworks: server clock (this machine's UTC clock), avatar images, app id (setting STEAM_APP_ID).
using System;

namespace Steamworks
{
    public static class SteamUtils
    {
        const uint DefaultAppId = 480;

        /// <summary>This machine's UTC clock, or the Unix seconds that STEAM_SERVER_TIME names.</summary>
        public static uint GetServerRealTime()
        {
            uint t;
            return uint.TryParse(Environment.GetEnvironmentVariable("STEAM_SERVER_TIME"), out t) ? t : (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static AppId_t GetAppID()
        {
            uint id;
            return (AppId_t)(uint.TryParse(Environment.GetEnvironmentVariable("STEAM_APP_ID"), out id) ? id : DefaultAppId);
        }

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            bool known = SteamFriends.IsImageLoaded(iImage);
            pnWidth = pnHeight = known ? (uint)SteamFriends.AvatarSize : 0;
            return known;
        }

        /// <summary>The placeholder avatar: opaque white RGBA, rows top-down.</summary>
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            int size = 4 * SteamFriends.AvatarSize * SteamFriends.AvatarSize;
            if (!SteamFriends.IsImageLoaded(iImage) || pubDest == null || nDestBufferSize < size || pubDest.Length < size) return false;
            Array.Fill(pubDest, (byte)0xFF, 0, size);
            return true;
        }
    }
}
