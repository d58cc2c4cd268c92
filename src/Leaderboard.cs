/*
 * Shows a scrolling leaderboard of ranked players whose Steam avatars load on demand. Leaderboard
 * wraps each RankModel in a LeaderboardData and hands the array to the base ScrollingList. On
 * Clear it releases every entry before clearing the base list. A LeaderboardData listens for its
 * model's avatar handle, reads the RGBA pixels from Steam into a Texture2D and Sprite, and reports
 * the Sprite through onAvatarLoaded. A LeaderboardItem row shows one entry and subscribes to that
 * callback while it holds the entry, recoloring its labels, backgrounds and placeholder avatar
 * from a shared color block when selection changes.
 */
using System;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Leaderboard : ScrollingList<LeaderboardItem, LeaderboardData>
{
    /// <summary>
    /// Entries created by the last Init, kept so Clear can release their avatars and listeners.
    /// </summary>
    LeaderboardData[] data;

    [HideInInspector]
    public LeaderboardItemColorBlock colors = new LeaderboardItemColorBlock();

    /// <summary>
    /// Pushes the shared color block to every row, inactive ones included; each row keeps a
    /// reference to this same instance.
    /// </summary>
    public void UpdateColors()
    {
        LeaderboardItem[] children = GetComponentsInChildren<LeaderboardItem>(true);
        foreach (LeaderboardItem child in children)
            child.SetColors(colors);
    }

    /// <summary>
    /// Builds one entry per model, each hooked to its model's avatar updates, then passes them to
    /// the base list with the selected index.
    /// </summary>
    public void Init(RankModel[] rankData, int selected)
    {
        data = new LeaderboardData[rankData.Length];
        for (int i = 0; i < rankData.Length; ++i)
            data[i] = new LeaderboardData(this, rankData[i]);
        Init(data, selected);
    }

    /// <summary>
    /// Entries are released first, so their textures and callbacks are gone before the base list
    /// clears its rows.
    /// </summary>
    public override void Clear(bool immediate = false)
    {
        if (data != null)
        {
            for (int i = 0; i < data.Length; ++i)
                data[i].Clear();
            data = null;
        }
        base.Clear(immediate);
    }
}

public class LeaderboardData
{
    public RankModel rankedPlayer { get; private set; }
    public Action<Sprite> onAvatarLoaded;
    public Sprite avatar { get; private set; }
    public bool avatarLoaded { get; private set; }
    Coroutine avatarLoader;
    Leaderboard coroutineHolder;

    public LeaderboardData(Leaderboard holder, RankModel model)
    {
        rankedPlayer = model;
        // The model calls back with a Steam image handle when the avatar changes; Clear unhooks
        // it.
        rankedPlayer.AvatarUrlUpdated = UpdateAvatar;
        avatarLoaded = false;
        coroutineHolder = holder;
        avatar = null;
    }

    /// <summary>
    /// Drops the listeners and destroys the Sprite and Texture2D this object created.
    /// </summary>
    public void Clear()
    {
        onAvatarLoaded = null;
        rankedPlayer.AvatarUrlUpdated -= UpdateAvatar;
        if (avatarLoader != null)
        {
            coroutineHolder.StopCoroutine(avatarLoader);
            avatarLoader = null;
        }
        coroutineHolder = null;
        if (avatar != null)
        {
            // The texture was created by LoadAvatar and is owned here, so it is destroyed along
            // with the Sprite.
            GameObject.Destroy(avatar.texture);
            GameObject.Destroy(avatar);
        }
        avatarLoaded = false;
    }

    void UpdateAvatar(int handle)
    {
        if (this == null)
            return; //Avoid coroutine dispatched after object is deleted
        uint avatarW, avatarH;
        // Steam reports the avatar's width and height for the handle; these size the pixel buffer
        // and the texture.
        if (!SteamUtils.GetImageSize(handle, out avatarW, out avatarH))
        {
            Debug.LogWarning("Invalid avatar handle passed, failed to retrieve image size");
            return;
        }
        LoadAvatar(handle, (int)avatarW, (int)avatarH);
    }

    void LoadAvatar(int handle, int avatarW, int avatarH)
    {
        int bufferSize = 4 * avatarW * avatarH * 2;
        byte[] avatarPixels = new byte[bufferSize];
        if (!SteamUtils.GetImageRGBA(handle, avatarPixels, avatarPixels.Length))
        {
            Debug.LogWarning("Invalid avatar data, failed to retrieve image pixels");
            return;
        }
        // RGBA32 without mipmaps matches Steam's four bytes per pixel; the last argument marks the
        // texture as linear.
        Texture2D avatarTexture = new Texture2D(avatarW, avatarH, TextureFormat.RGBA32, false, true);
        avatarTexture.LoadRawTextureData(avatarPixels);
        avatarTexture.Apply();

        // The Sprite covers the whole texture with a centred pivot. A row already showing this
        // entry gets it through onAvatarLoaded, while a row set later reads avatar directly
        // because avatarLoaded is now true.
        avatar = Sprite.Create(avatarTexture, new Rect(0f, 0f, avatarW, avatarH), new Vector2(0.5f, 0.5f));
        avatarLoaded = true;
        if (onAvatarLoaded != null)
            onAvatarLoaded(avatar);
    }
}

/// <summary>
/// Serializable so the colors can be edited in the Inspector; each row picks the normal or selected
/// pair from its selected state.
/// </summary>
[Serializable]
public class LeaderboardItemColorBlock
{
    public Color normalBGColor = Color.white;
    public Color selectedBGColor = Color.black;
    public Color normalLabelColor = Color.black;
    public Color selectedLabelColor = Color.white;
}

public class LeaderboardItem : ScrollingListItem<LeaderboardData>
{
    public Image[] backgrounds;
    public Text[] labels;
    [Space(5)]
    public Text rank;
    public Image avatar;
    public Text player;
    public Text score;
    [Space(5)]
    public Sprite phAvatar;
    public Sprite phAvatarSelected;
    [Space(5)]
    public LeaderboardItemColorBlock colors = new LeaderboardItemColorBlock();

    /// <summary>
    /// The entry currently shown, replaced by Set and used to tell whether a real avatar is loaded.
    /// </summary>
    public LeaderboardData data { get; private set; }

    public void SetColors(LeaderboardItemColorBlock colorsBlock)
    {
        // Stores the reference, not a copy, so every row shares one block with the leaderboard.
        colors = colorsBlock;
        UpdateColors();
    }

    public void UpdateColors()
    {
        for (int i = 0; i < labels.Length; ++i)
        {
            if (labels[i] == null)
                continue;
            labels[i].color = selected ? colors.selectedLabelColor : colors.normalLabelColor;
        }
        for (int i = 0; i < backgrounds.Length; ++i)
        {
            if (backgrounds[i] == null)
                continue;
            backgrounds[i].color = selected ? colors.selectedBGColor : colors.normalBGColor;
        }
        // The placeholder, at normal scale, is shown only while no avatar is loaded; a loaded
        // avatar stays as it is on selection changes.
        if (data == null || !data.avatarLoaded)
        {
            avatar.sprite = selected ? phAvatarSelected : phAvatar;
            avatar.transform.localScale = Vector3.one;
        }
    }

    public override void OnSelected()
    {
        UpdateColors();
    }

    public override void OnDeselected()
    {
        UpdateColors();
    }

    public override void Set(LeaderboardData rankData)
    {
        // Unsubscribes from the previous entry so that entry's later avatar load cannot overwrite
        // this row.
        if (data != null)
            data.onAvatarLoaded -= UpdateAvatar;
        data = rankData;
        if (data.avatarLoaded)
            UpdateAvatar(rankData.avatar);
        else
            data.onAvatarLoaded = UpdateAvatar;
        // Rank is zero-padded to four digits: 7 becomes 0007, while 12345 stays 12345.
        rank.text = data.rankedPlayer.Rank.ToString("0000");
        player.text = data.rankedPlayer.OnlineId.ToString();
        score.text = data.rankedPlayer.Score.ToString();

        UpdateColors();
    }

    private void UpdateAvatar(Sprite spr)
    {
        if (this == null || !isActiveAndEnabled)
            return; //Avoid callback trigger when object is destroyed
        avatar.sprite = spr;
        // LoadRawTextureData fills the texture from its bottom row, while the Steam image starts
        // at the top, so the avatar is flipped back with a negative y scale.
        avatar.transform.localScale = new Vector3(1f, -1f, 1f);
    }

    public void OnDestroy()
    {
        // Detaches this row from its entry so an avatar that loads after destruction is not
        // delivered here.
        if (data != null)
            data.onAvatarLoaded = null;
    }
}
