// Stand-in for Steamworks: persona names (own from STEAM_USER_NAME, others from the store) and placeholder avatars.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// Avatar handles are numbered 1, 2, 3 in request order and count as loaded only after the
    /// queued callback runs, so the first request for any user always gives -1.
    /// </summary>
    public static class SteamFriends
    {
        internal const int AvatarSize = 64;
        static readonly Dictionary<ulong, int> avatars = new Dictionary<ulong, int>();
        static readonly HashSet<int> loaded = new HashSet<int>();

        public static string GetPersonaName()
        {
            string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
            return string.IsNullOrEmpty(name) ? "Player" : name;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            string name = "";
            SteamStore.Use(s => { s.Names.TryGetValue(steamIDFriend.ToString(), out name); return false; });
            return name ?? "";
        }

        /// <summary>-1 while the image loads (AvatarImageLoaded_t follows at RunCallbacks), then its handle.</summary>
        public static int GetLargeFriendAvatar(CSteamID steamIDFriend)
        {
            lock (loaded)
            {
                int handle;
                if (avatars.TryGetValue(steamIDFriend.m_SteamID, out handle))
                    return loaded.Contains(handle) ? handle : -1;
                handle = avatars.Count + 1;
                avatars[steamIDFriend.m_SteamID] = handle;
                CallbackDispatcher.Enqueue(() =>
                {
                    lock (loaded) loaded.Add(handle);
                    Callback<AvatarImageLoaded_t>.Dispatch(new AvatarImageLoaded_t { m_steamID = steamIDFriend, m_iImage = handle, m_iWide = AvatarSize, m_iTall = AvatarSize });
                });
                return -1;
            }
        }

        internal static bool IsImageLoaded(int iImage)
        {
            lock (loaded) return loaded.Contains(iImage);
        }
    }
}
