// Stand-in for the platform's lobby service: the file that holds users, sessions and invitations, shared by every local process (folder: LOBBY_PATH).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace Lobby
{
    internal class LobbyStore
    {
        /// <summary>A member that has not polled for this many seconds has left.</summary>
        const double Timeout = 5;

        /// <summary>The newest game version that signed in.</summary>
        public int Version { get; set; }
        public ulong NextId { get; set; } = 1;
        /// <summary>User id to name, for everyone who signed in.</summary>
        public Dictionary<ulong, string> Users { get; set; } = new Dictionary<ulong, string>();
        public List<LobbySession> Sessions { get; set; } = new List<LobbySession>();
        /// <summary>Invited user id to session id.</summary>
        public Dictionary<ulong, ulong> Invitations { get; set; } = new Dictionary<ulong, ulong>();

        internal static double Now { get { return (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds; } }

        static string FilePath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("LOBBY_PATH");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "lobby-standin");
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, "lobby.json");
            }
        }

        /// <summary>Reads the file under an exclusive lock, drops the members that have gone, runs op and writes the file back.</summary>
        internal static T Use<T>(Func<LobbyStore, T> op)
        {
            string path = FilePath;
            for (int attempt = 0; ; attempt++)
            {
                FileStream fs;
                try { fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (attempt < 500) { Thread.Sleep(10); continue; }
                using (fs)
                {
                    LobbyStore store = fs.Length == 0 ? new LobbyStore() : JsonSerializer.Deserialize<LobbyStore>(fs);
                    double now = Now;
                    foreach (LobbySession s in store.Sessions) s.Members.RemoveAll(m => m.Seen < now - Timeout);
                    // A session closes when its host leaves.
                    store.Sessions.RemoveAll(s => !s.Members.Exists(m => m.Id == s.Owner));
                    foreach (ulong user in new List<ulong>(store.Invitations.Keys))
                        if (store.Find(store.Invitations[user]) == null) store.Invitations.Remove(user);
                    T result = op(store);
                    fs.SetLength(0);
                    JsonSerializer.Serialize(fs, store);
                    return result;
                }
            }
        }

        internal LobbySession Find(ulong id)
        {
            return Sessions.Find(s => s.Id == id);
        }
    }
}
