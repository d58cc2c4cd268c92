/*
 * One player row with a name, a kit number, substitute and injury markers, and an optional pitch
 * position whose number mirrors the kit number. SetData fills the row. Switch swaps player data
 * between two rows, while each row keeps its substitute state and pitch slot. Update recolors the
 * kit number every frame to follow the button's label colors, or the name's color when there is no
 * enabled button.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerListItem : MonoBehaviour
{
    public Text playerName;
    public Text kitNumber;
    public CanvasGroup subMarker;
    public CanvasGroup injuredMarker;

    ExtendedButton m_buttonComp;

    public PlayerData playerData { get; private set; }
    public ExtendedButton buttonComp
    {
        get
        {
            if (m_buttonComp == null)
                m_buttonComp = GetComponent<ExtendedButton>();
            return m_buttonComp;
        }
    }
    public bool isSubstitute { get; private set; }
    public bool isInjured { get; private set; }
    /// <summary>
    /// A row counts as on the pitch only when it is not a substitute and has a position.
    /// </summary>
    public bool isOnPitch { get { return !isSubstitute && posOnPitch != null; } }
    public PitchPosition posOnPitch { get; private set; }

    public bool selected
    {
        get
        {
            // Reads the cached field, not buttonComp, so before OnEnable or any buttonComp access
            // this reports false and ignores writes. Selection is the button's locked state.
            return m_buttonComp == null ? false : m_buttonComp.locked;
        }
        set
        {
            if (m_buttonComp == null)
                return;
            m_buttonComp.locked = value;
        }
    }

    public void OnEnable()
    {
        m_buttonComp = GetComponent<ExtendedButton>();
    }

    public void Awake()
    {
        // Rows start as substitutes until SetData says otherwise.
        isSubstitute = true;
    }

    public void Update()
    {
        if (buttonComp != null && buttonComp.enabled)
        {
            if (buttonComp.locked)
                kitNumber.color = buttonComp.lockedLabelColors.normalColor;
            else
                kitNumber.color = buttonComp.labelColors.normalColor;
        }
        else
            kitNumber.color = playerName.color;
    }

    public void SetData(PlayerData data, bool substitute, PitchPosition pitchPos)
    {
        playerData = data;
        isSubstitute = substitute;
        // SetData always clears the injury flag and hides its marker.
        isInjured = false;
        posOnPitch = pitchPos;

        playerName.text = playerData.fullName;
        kitNumber.text = playerData.kitNumber.ToString();

        subMarker.alpha = isSubstitute ? 1f : 0f;
        injuredMarker.alpha = isInjured ? 1f : 0f;

        if (posOnPitch != null)
            posOnPitch.SetNumber(playerData.kitNumber);

        if (buttonComp != null)
        {
            buttonComp.label = playerName;
            buttonComp.SetText(playerData.fullName);
            kitNumber.color = buttonComp.label.color;
        }
    }

    public void SetCallback(PlayerSelectedCallback callback)
    {
        // The callback receives this row, so one handler can serve all rows.
        if (buttonComp != null && callback != null)
            buttonComp.SetCallback(() => { callback(this); }, false);
    }

    public void SetColors(ColorBlock button, ColorBlock label = new ColorBlock(), ColorBlock lockedButton = new ColorBlock(), ColorBlock lockedLabel = new ColorBlock())
    {
        if (buttonComp != null)
        {
            buttonComp.SetColors(button, label, lockedButton, lockedLabel);
            kitNumber.color = buttonComp.locked ? lockedLabel.normalColor : label.normalColor;
        }
    }

    public static void Switch(PlayerListItem left, PlayerListItem right)
    {
        // Only playerData moves; substitute flags and pitch positions stay with their rows, and
        // each pitch slot's number is updated to its new player.
        PlayerData data = left.playerData;
        left.playerData = right.playerData;
        right.playerData = data;
        if (left.buttonComp != null)
        {
            left.buttonComp.SetText(left.playerData.fullName);
            // Kit number text is refreshed only when the row has a button.
            left.kitNumber.text = left.playerData.kitNumber.ToString();
        }
        if (left.isOnPitch)
            left.posOnPitch.SetNumber(left.playerData.kitNumber);

        if (right.buttonComp != null)
        {
            right.buttonComp.SetText(right.playerData.fullName);
            right.kitNumber.text = right.playerData.kitNumber.ToString();
        }
        if (right.isOnPitch)
            right.posOnPitch.SetNumber(right.playerData.kitNumber);
    }
}
