using System;
using System.Collections.Generic;
using Steamworks;

/// <summary>
/// One leaderboard entry.
/// </summary>
public class RankModel
{
    /// <summary>
    /// Models whose avatar is loading; one AvatarImageLoaded_t callback serves them all.
    /// </summary>
    static readonly List<RankModel> waiting = new List<RankModel>();
    static Callback<AvatarImageLoaded_t> avatarImageLoaded;

    readonly CSteamID steamID;

    public RankModel(LeaderboardEntry_t entry)
    {
        steamID = entry.m_steamIDUser;
        Rank = entry.m_nGlobalRank;
        OnlineId = SteamFriends.GetFriendPersonaName(steamID);
        Score = entry.m_nScore;
        missingAvatar = true;
    }

    public int Rank { get; private set; }
    public string OnlineId { get; private set; }
    public int Score { get; private set; }
    public bool missingAvatar { get; private set; }
    /// <summary>
    /// Receives the Steam image handle of the loaded avatar.
    /// </summary>
    public Action<int> AvatarUrlUpdated { get; set; }

    /// <summary>
    /// -1 means the image is loading and AvatarImageLoaded_t follows; 0 means the user has none.
    /// </summary>
    public void RequestAvatar()
    {
        int handle = SteamFriends.GetLargeFriendAvatar(steamID);
        if (handle == -1)
        {
            if (avatarImageLoaded == null)
                avatarImageLoaded = Callback<AvatarImageLoaded_t>.Create(OnAvatarImageLoaded);
            if (!waiting.Contains(this))
                waiting.Add(this);
        }
        else if (handle > 0)
        {
            AvatarLoaded(handle);
        }
    }

    static void OnAvatarImageLoaded(AvatarImageLoaded_t result)
    {
        foreach (RankModel model in waiting.FindAll(m => m.steamID == result.m_steamID))
        {
            waiting.Remove(model);
            model.AvatarLoaded(result.m_iImage);
        }
    }

    void AvatarLoaded(int handle)
    {
        missingAvatar = false;
        if (AvatarUrlUpdated != null)
            AvatarUrlUpdated(handle);
    }
}
