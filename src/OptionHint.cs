/*
 * Holds a hint string for an option's help button and hides the button when there is no hint;
 * ShowHint shows the hint as a localized key in a simple info dialog with its callbacks cleared.
 */
using UnityEngine;

[RequireComponent(typeof(ExtendedButton))]
public class OptionHint : MonoBehaviour
{
    ExtendedButton m_button;
    string hint;

    public ExtendedButton buttonComp
    {
        get
        {
            if (m_button == null)
                m_button = GetComponent<ExtendedButton>();
            return m_button;
        }
    }

    public void Set(string desc)
    {
        hint = desc;
        gameObject.SetActive(!string.IsNullOrEmpty(desc));
    }

    public void ShowHint()
    {
        DialogBox._.SetCallbacks(null, null);
        DialogBox._.content.key = hint;
        DialogBox._.Show(DialogBox.MsgType.Info, DialogBox.BoxType.Simple);
    }
}
