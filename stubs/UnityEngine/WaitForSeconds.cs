// Stand-in for the Unity engine: WaitForSeconds, a coroutine wait on the game clock.
namespace UnityEngine
{
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
