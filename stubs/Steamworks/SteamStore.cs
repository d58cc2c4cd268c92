// Stand-in for Steamworks: the file that holds leaderboards, achievements and persona names, shared by local processes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace Steamworks
{
    internal class SteamStore
    {
        /// <summary>User id to persona name.</summary>
        public Dictionary<string, string> Names { get; set; } = new Dictionary<string, string>();
        /// <summary>Leaderboard names; a board's handle is its index + 1.</summary>
        public List<string> Boards { get; set; } = new List<string>();
        /// <summary>Board name to [user id, score] in upload order, which breaks ties.</summary>
        public Dictionary<string, List<long[]>> Scores { get; set; } = new Dictionary<string, List<long[]>>();
        /// <summary>User id to unlocked achievement names.</summary>
        public Dictionary<string, List<string>> Achievements { get; set; } = new Dictionary<string, List<string>>();

        static string FilePath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("STEAM_DATA_PATH");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "steam-standin");
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, "steamstore.json");
            }
        }

        /// <summary>Reads the file under an exclusive lock, runs op, and writes the file back when op returns true.</summary>
        internal static void Use(Func<SteamStore, bool> op)
        {
            string path = FilePath;
            for (int attempt = 0; ; attempt++)
            {
                FileStream fs;
                try { fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (attempt < 500) { Thread.Sleep(10); continue; }
                using (fs)
                {
                    SteamStore store = fs.Length == 0 ? new SteamStore() : JsonSerializer.Deserialize<SteamStore>(fs);
                    if (!op(store)) return;
                    fs.SetLength(0);
                    JsonSerializer.Serialize(fs, store);
                    return;
                }
            }
        }
    }
}
