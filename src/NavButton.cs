/*
 * Binds an on-screen navigation button to one action that runs on a click or on a controller
 * shortcut. Init stores the shortcut, icon, label color and cursor target, and routes the
 * ExtendedButton's clicks to Execute as player one. SetAction installs the action and shows or
 * hides the button. StepUpdate, called from outside, polls each player's menu controller for the
 * shortcut. Execute runs the action only while the button is active and unlocked and global menu
 * input is neither locked nor ignored.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NavButton : MonoBehaviour {
    public Image icon;
    public LocalizedText label;
    NavButtonEvent m_actions;
    InputActions m_input;
    public KOCursorTarget cursorTarget { get; private set; }
    public bool active { get; private set; }
    public NavButtonType navType { get; private set; }

    bool m_locked;
    public bool locked
    {
        get
        {
            return m_locked;
        }
        set
        {
            m_locked = value;
            // cursorTarget is found only by Init, so before Init this changes the lock alone and
            // not focus.
            if (cursorTarget != null)
                cursorTarget.focusable = !m_locked;
        }
    }

    public void Init(NavButtonType navigationType, NavButtonData initData)
    {
        if (initData.button != this)
        {
            Debug.LogError("Trying to initialize a navButton with incorrect data.");
            return;
        }
        ListenToInput(initData.shortcut);
        icon.sprite = initData.icon;
        label.textComponent.color = initData.color;
        navType = navigationType;
        cursorTarget = GetComponent<KOCursorTarget>();
        ExtendedButton otherButton = GetComponent<ExtendedButton>();
        if (otherButton != null)
            otherButton.onClick.AddListener(() => { Execute(InputSource.Player1); });
    }

    public void Set(string labelKey, UnityEngine.Events.UnityAction<InputSource> action)
    {
        SetAction(action);
        if (labelKey != null)
            SetLabel(labelKey);
    }

    public void ListenToInput(InputActions input)
    {
        m_input = input;
    }

    public void SetAction(UnityEngine.Events.UnityAction<InputSource> action)
    {
        if (m_actions == null)
            m_actions = new NavButtonEvent();
        // Only one action is held at a time; a null action leaves none, marks the button inactive
        // and hides its object.
        m_actions.RemoveAllListeners();
        if(action != null)
            m_actions.AddListener(action);
        active = (action != null);
        gameObject.SetActive(active);
    }

    public void SetLabel(string labelText, bool rawText = false)
    {
        // Empty text or rawText sets the shown text directly; otherwise the string is taken as a
        // localization key.
        if (string.IsNullOrEmpty(labelText) || rawText)
            label.text = labelText;
        else
            label.key = labelText;
    }

    public void Execute(InputSource player)
    {
        if (m_actions == null || !active || locked || ProjectGlobals.MenuMaster.inputLocked || ProjectGlobals.Input.inputIgnored)
            return;
        m_actions.Invoke(player);
    }

    public void StepUpdate()
    {
        if (!active || locked || ProjectGlobals.MenuMaster.inputLocked || ProjectGlobals.Input.inputIgnored || cursorTarget == null)
            return;

        // iplayer counts the enum values in order, so the Nth InputSource is checked against menu
        // controller N even when earlier players are skipped.
        int iplayer = 0;
        foreach (InputSource player in Enum.GetValues(typeof(InputSource)))
        {
            if (cursorTarget.IsAllowed(player))
            {
                if (UInput._.GetMenuController(iplayer) is MenuInput menu && menu.CheckPressed(m_input))
                {
                    Execute(player);
                }
            }
            iplayer++;
        }
    }
}
