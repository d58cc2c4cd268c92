/*
 * Unlocks Steam achievements named after KORTrophy values. EnsureInitialized registers the stats
 * callbacks once and requests current stats, and ready turns true when they arrive for this user
 * and app. AwardTrophy unlocks and stores a trophy only when Steam is running and the achievement
 * is known and still locked. It then awards PracticeMakesPerfect once every practice trophy is
 * unlocked.
 */
using UnityEngine;
using Steamworks;

public static class TrophyManager
{
    static bool _initialized = false;

    static Callback<UserStatsReceived_t> userStatsReceived;
    static Callback<UserStatsStored_t> userStatsStored;
    static Callback<UserAchievementStored_t> userAchievementStored;

    /// <summary>
    /// Delegates and Callback handles sit in static fields so the registrations stay referenced for
    /// the program's lifetime.
    /// </summary>
    static Callback<UserStatsReceived_t>.DispatchDelegate userStatsReceivedShim = OnUserStatsReceived;
    static Callback<UserStatsStored_t>.DispatchDelegate userStatsStoredShim = OnUserStatsStored;
    static Callback<UserAchievementStored_t>.DispatchDelegate userAchievementStoredShim = OnUserAchievementStored;

    public static bool ready { get; private set; }

    public static void EnsureInitialized()
    {
        if (!_initialized)
        {
            Initialize();
        }
    }

    static void Initialize()
    {
        // Set before the Steam check, so if Steam isn't initialized the registration is never
        // retried and ready stays false.
        _initialized = true;
        ready = false;

        if (SteamManager.Initialized)
        {
            userStatsReceived = Callback<UserStatsReceived_t>.Create(userStatsReceivedShim);
            userStatsStored = Callback<UserStatsStored_t>.Create(userStatsStoredShim);
            userAchievementStored = Callback<UserAchievementStored_t>.Create(userAchievementStoredShim);

            SteamUserStats.RequestCurrentStats();
        }
    }

    public static void AwardTrophy(KORTrophy trophy)
    {
        if (!SteamAPI.IsSteamRunning())
        {
            Debug.LogWarning("Can't award trophy " + trophy.ToString() + " : SteamAPI is not running");
            return;
        }
        if (!Exists(trophy))
        {
            Debug.LogWarning("Can't award trophy " + trophy.ToString() + " : it doesn't exist in the local cache");
            return;
        }
        if (IsUnlocked(trophy))
        {
            Debug.LogWarning("Can't award trophy " + trophy.ToString() + " : already unlocked");
            return;
        }

        Debug.LogWarning("AWARDING TROPHY: " + trophy);
        UnlockInternal(trophy);

        CheckPracticeComplete();
    }

    /// <summary>
    /// All seven must be unlocked before PracticeMakesPerfect is awarded.
    /// </summary>
    static KORTrophy[] practiceTrophies = new KORTrophy[]
    {
        KORTrophy.CentreScore,
        KORTrophy.ChainOf20,
        KORTrophy.CrossAndHeader,
        KORTrophy.CrossAndSlide,
        KORTrophy.PowerLob,
        KORTrophy.PrecisionLob,
        KORTrophy.TenTaps
    };

    static void CheckPracticeComplete()
    {
        // Awarding the meta trophy calls AwardTrophy, which re-enters this method; this early
        // return ends that nesting once PracticeMakesPerfect reads as unlocked.
        if (IsUnlocked(KORTrophy.PracticeMakesPerfect))
            return;
        int achieved = 0;
        foreach(KORTrophy t in practiceTrophies)
        {
            achieved += IsUnlocked(t) ? 1 : 0;
        }
        if(achieved == practiceTrophies.Length)
        {
            AwardTrophy(KORTrophy.PracticeMakesPerfect);
        }
    }

    static bool IsUnlocked(KORTrophy trophy)
    {
        bool success, value;
        // The enum name serves as the Steam achievement name; true only when the lookup succeeds
        // and the unlocked flag is set.
        success = SteamUserStats.GetAchievement(trophy.ToString(), out value);
        return success && value;
    }

    static bool Exists(KORTrophy trophy)
    {
        bool success, value;
        // Only the lookup's success counts, so a failed lookup is treated as a trophy that doesn't
        // exist.
        success = SteamUserStats.GetAchievement(trophy.ToString(), out value);
        return success;
    }

    static void UnlockInternal(KORTrophy trophy)
    {
        SteamUserStats.SetAchievement(trophy.ToString());
        // StoreStats sends the change; its outcome arrives later through OnUserStatsStored and
        // OnUserAchievementStored.
        SteamUserStats.StoreStats();
    }

    static void OnUserStatsReceived(UserStatsReceived_t result)
    {
        // Any mismatch, such as stats for another user, sets ready back to false.
        ready = result.m_eResult == EResult.k_EResultOK
                && result.m_steamIDUser == SteamUser.GetSteamID()
                && result.m_nGameID == SteamManager.KORAppID;
    }

    static void OnUserStatsStored(UserStatsStored_t result)
    {
        // Results for other app IDs are ignored.
        if (result.m_nGameID != SteamManager.KORAppID)
            return;

        if (result.m_eResult == EResult.k_EResultOK)
            Debug.Log("User Stats stored successfully");
        else
            Debug.Log("Something went wrong while storing User Stats (ret value is " + result.m_eResult + ")");
    }

    static void OnUserAchievementStored(UserAchievementStored_t result)
    {
        if (result.m_nGameID != SteamManager.KORAppID)
            return;

        Debug.Log("Successfully stored achievement " + result.m_rgchAchievementName);
    }
}
