/*
 * Shows one player's stats as a column of bars plus a player label. Start replaces any existing
 * children with barsCount bars from the prefab and blanks them. SetForPlayer fills the bars in
 * order from the player's stats and fills the label from the player. Colors are applied to the
 * bars and the label on enable, at Start and on SetColors.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerStatGraph : MonoBehaviour
{
    public PlayerStatBar barPrefab;
    public int barsCount;
    [Space(5)]
    public PlayerListItem playerLabel;
    [Space(5)]
    public Color mainColor = Color.white;
    public Color secondaryColor = Color.black;

    [SerializeField, HideInInspector]
    protected List<PlayerStatBar> m_bars = new List<PlayerStatBar>();

    public virtual void Start()
    {
        //Delete existing clones
        for (int i = 0; i < transform.childCount; ++i)
            Destroy(transform.GetChild(i).gameObject);
        // Old children are destroyed only at the end of the frame, so they still exist while the
        // new bars are added.
        m_bars.Clear();

        // A negative count is taken by its size: -4 builds four bars.
        barsCount = Mathf.Abs(barsCount);
        for(int i = 0; i < barsCount; ++i)
        {
            PlayerStatBar newBar = CreateStatBar();
            if (newBar != null)
                m_bars.Add(newBar);
        }
        Clear();
        UpdateColors();
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }

    public void OnEnable()
    {
        UpdateColors();
    }

    public void SetColors(Color _mainColor, Color _secondaryColor)
    {
        mainColor = _mainColor;
        secondaryColor = _secondaryColor;
        UpdateColors();
    }

    public void UpdateColors()
    {
        foreach (PlayerStatBar bar in m_bars)
            bar.SetColor(mainColor, secondaryColor);
        playerLabel.playerName.color = mainColor;
        playerLabel.kitNumber.color = mainColor;
    }

    public void SetForPlayer(PlayerData data, bool substitute)
    {
        // Example: 6 bars and 4 stats set the first four bars; the last two keep their earlier
        // values.
        int target = System.Math.Min(m_bars.Count, data.stats.Length);
        for (int i = 0; i < target; ++i)
            m_bars[i].SetValue(data.stats[i]);
        playerLabel.SetData(data, substitute, null);
    }

    public void Clear()
    {
        // Each bar gets a placeholder title and a half-full value.
        for (int i = 0; i < m_bars.Count; ++i)
            m_bars[i].SetValue(new PlayerStatVal(".", 0.5f));
        playerLabel.playerName.text = string.Empty;
        playerLabel.kitNumber.text = string.Empty;
        playerLabel.subMarker.alpha = 0f;
        playerLabel.injuredMarker.alpha = 0f;
    }

    protected PlayerStatBar CreateStatBar()
    {
        if (barPrefab == null)
            return null;

        GameObject newBar = Instantiate(barPrefab.gameObject);
        newBar.transform.SetParent(transform, false);
        return newBar.GetComponent<PlayerStatBar>();
    }
}
