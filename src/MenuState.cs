/*
 * Records a menu position as the screen it came from, the transition used and a free-form state
 * string. ToString writes these three fields joined by '|', and Parse reads them back in the same
 * order.
 */
using UnityEngine;

/// <summary>
/// Represents the state needed to permanently record a general position in the main menu.
/// </summary>
public class MenuState
{
    public ScreenID from;
    public ScreenTransition transitionFrom;
    public string screenState;

    public MenuState(ScreenID prev, ScreenTransition prevTransit, string state)
    {
        from = prev;
        transitionFrom = prevTransit;
        screenState = state;
    }

    public override string ToString()
    {
        string[] fields =
        {
            from.ToString(),
            transitionFrom.ToString(),
            screenState
        };

        return string.Join("|", fields);
    }

    public static MenuState Parse(string serialized)
    {
        string[] fields = serialized.Split('|');

        ScreenID screenFrom = ScreenID.None;
        ScreenTransition transitionFrom = ScreenTransition.None;
        string state = string.Empty;

        // With fewer than three fields, such as an empty string that splits into one field, the
        // result keeps None, None and an empty state. Enum.Parse throws if a name is not a member.
        if (fields.Length >= 3)
        {
            screenFrom = (ScreenID)System.Enum.Parse(typeof(ScreenID), fields[0]);
            transitionFrom = (ScreenTransition)System.Enum.Parse(typeof(ScreenTransition), fields[1]);
            state = fields[2];
        }

        return new MenuState(screenFrom, transitionFrom, state);
    }
}
