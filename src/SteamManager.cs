using UnityEngine;
using Steamworks;

/// <summary>
/// Starts Steam, then the ratings and the trophies, and delivers Steam's callbacks each frame.
/// </summary>
public class SteamManager : MonoBehaviour
{
    public const uint KORAppID = 480;

    public static bool Initialized { get; private set; }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        Initialized = SteamAPI.Init();
        if (!Initialized)
        {
            Debug.LogError("SteamAPI.Init() failed");
            return;
        }
        RankManager.EnsureInitialized();
        TrophyManager.EnsureInitialized();
    }

    void Update()
    {
        if (Initialized)
            SteamAPI.RunCallbacks();
    }

    void OnDestroy()
    {
        if (!Initialized)
            return;
        Initialized = false;
        SteamAPI.Shutdown();
    }
}
