// Stand-in for the Unity engine: KeyCode, keyboard keys (only named by an alias in the game).
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
    }
}
