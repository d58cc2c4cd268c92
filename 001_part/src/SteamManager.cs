using UnityEngine;

/// <summary>
/// Starts Steam.
/// </summary>
public class SteamManager : MonoBehaviour
{
    public const uint KORAppID = 480;

    public static bool Initialized { get; private set; }
}
