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
        string[] rip =
        {
            from.ToString(),
            transitionFrom.ToString(),
            screenState
        };

        // screenState must not contain '|', because Parse keeps only the third field.
        return string.Join("|", rip);
    }

    /// <summary>
    /// Inverse of ToString. With fewer than three fields the result is None, None and an empty
    /// state; an unrecognised enum name makes Enum.Parse throw.
    /// </summary>
    public static MenuState Parse(string serialized)
    {
        string[] thingies = serialized.Split('|');

        ScreenID screenFrom = ScreenID.None;
        ScreenTransition transitionFrom = ScreenTransition.None;
        string state = string.Empty;

        if (thingies.Length >= 3)
        {
            screenFrom = (ScreenID)System.Enum.Parse(typeof(ScreenID), thingies[0]);
            transitionFrom = (ScreenTransition)System.Enum.Parse(typeof(ScreenTransition), thingies[1]);
            state = thingies[2];
        }

        return new MenuState(screenFrom, transitionFrom, state);
    }
}
