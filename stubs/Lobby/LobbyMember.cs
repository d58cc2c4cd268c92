// Stand-in for the platform's lobby service: one member of a session.
namespace Lobby
{
    public class LobbyMember
    {
        public ulong Id { get; set; }
        public string Name { get; set; }
        /// <summary>Unix seconds of the member's last poll; a member silent for long has gone.</summary>
        public double Seen { get; set; }
    }
}
