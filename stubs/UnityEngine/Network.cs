// Stand-in for the Unity engine: Network, the old networking settings (only the send rate is set).
namespace UnityEngine
{
    public static class Network
    {
        /// <summary>Packets a second for the engine's own networking, which the game does not use.</summary>
        public static float sendRate { get; set; } = 15f;
    }
}
