/*
 * Maintains a column of player buttons created from a prefab under this transform. Fill matches
 * the number of rows to a count by destroying rows from the end or adding new ones, optionally
 * fills new rows with random default players, and then reapplies the four color blocks to every
 * row. m_players mirrors the rows in child order and backs the indexer, so Clear and Fill rebuild
 * it to stay in step with the children.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlayerList : MonoBehaviour
{
    public PlayerListItem playerButtonPrefab;
    public int listSize;

    public ColorBlock buttonColors = ColorBlock.defaultColorBlock;
    public ColorBlock labelColors = ColorBlock.defaultColorBlock;
    public ColorBlock lockedButtonColors = ColorBlock.defaultColorBlock;
    public ColorBlock lockedLabelColors = ColorBlock.defaultColorBlock;

    List<PlayerListItem> m_players = new List<PlayerListItem>();

    public PlayerListItem AddPlayer(PlayerSelectedCallback callback)
    {
        PlayerListItem button = CreatePlayerButton();
        if(button != null)
        {
            button.SetCallback(callback);
            m_players.Add(button);
        }
        // The layout is marked for rebuild even when no row was created.
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        return button;
    }

    PlayerListItem CreatePlayerButton()
    {
        if (playerButtonPrefab == null)
            return null;

        GameObject newButton = Instantiate(playerButtonPrefab.gameObject);
        newButton.transform.SetParent(transform, false);
        return newButton.GetComponent<PlayerListItem>();
    }

    /// <summary>
    /// Omitted blocks become default(ColorBlock), with every color transparent, not
    /// ColorBlock.defaultColorBlock. The blocks are only stored here; UpdateColors applies them.
    /// </summary>
    public void SetColors(ColorBlock button, ColorBlock label = new ColorBlock(), ColorBlock lockedButton = new ColorBlock(), ColorBlock lockedLabel = new ColorBlock())
    {
        buttonColors = button;
        labelColors = label;
        lockedButtonColors = lockedButton;
        lockedLabelColors = lockedLabel;
    }

    public void UpdateColors()
    {
        PlayerListItem[] children = GetComponentsInChildren<PlayerListItem>(true);
        foreach (PlayerListItem child in children)
            child.SetColors(buttonColors, labelColors, lockedButtonColors, lockedLabelColors);
    }

    public void Clear(bool immediate = false)
    {
        // Includes inactive rows, so every child row is destroyed.
        PlayerListItem[] children = GetComponentsInChildren<PlayerListItem>(true);
        foreach (PlayerListItem child in children)
            if (immediate)
                DestroyImmediate(child.gameObject);
            else
                Destroy(child.gameObject);
        m_players.Clear();
    }

    public void Fill(int count, PlayerSelectedCallback callback = null, bool immediate = false, bool randomData = false)
    {
        m_players.Clear();
        m_players.AddRange(GetComponentsInChildren<PlayerListItem>(true));
        // Example: with five rows and count 3, the last two rows are destroyed; with count 7, the
        // loop below adds two rows, and random data uses indices 5 and 6.
        while (m_players.Count > count && m_players.Count > 0)
        {
            PlayerListItem child = m_players[m_players.Count - 1];
            m_players.RemoveAt(m_players.Count - 1);
            if (immediate)
                DestroyImmediate(child.gameObject);
            else
                Destroy(child.gameObject);
        }
        for (int i = m_players.Count; i < count; ++i)
        {
            PlayerListItem entry = AddPlayer(callback);
            if (randomData)
                entry.SetData(PlayerData.GetDefaultRandomData(i), true, null);
        }

        UpdateColors();
    }

    public PlayerListItem this[int i] { get { return m_players[i]; } private set { m_players[i] = value; } }

    /// <summary>
    /// Restricts which players the cursor may focus each row with; rows without a KOCursorTarget
    /// are left alone.
    /// </summary>
    public void SetFocusConstraint(InputSource focusConstraint)
    {
        foreach (PlayerListItem item in m_players)
        {
            KOCursorTarget cursorTarget = item.GetComponent<KOCursorTarget>();
            if (cursorTarget != null)
                cursorTarget.allowed = focusConstraint;
        }
    }
}
