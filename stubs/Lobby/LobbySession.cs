// Stand-in for the platform's lobby service: a session (lobby) of two slots.
using System.Collections.Generic;

namespace Lobby
{
    public class LobbySession
    {
        public ulong Id { get; set; }
        public ulong Owner { get; set; }
        public bool Public { get; set; }
        public bool Locked { get; set; }
        /// <summary>The game version of its creator; only that version may join.</summary>
        public int Version { get; set; }
        /// <summary>The port the host listens on for the netplay connection, 0 until it does.</summary>
        public int Port { get; set; }
        public List<LobbyMember> Members { get; set; } = new List<LobbyMember>();
    }
}
