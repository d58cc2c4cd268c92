using System;
using Steamworks;

/// <summary>
/// One leaderboard entry.
/// </summary>
public class RankModel
{
    public RankModel(LeaderboardEntry_t entry) { throw new NotImplementedException("#9"); }

    public int Rank { get; private set; }
    public string OnlineId { get; private set; }
    public int Score { get; private set; }
    public bool missingAvatar { get; private set; }
    /// <summary>
    /// Receives the Steam image handle of the loaded avatar.
    /// </summary>
    public Action<int> AvatarUrlUpdated { get; set; }

    public void RequestAvatar() { throw new NotImplementedException("#9"); }
}
