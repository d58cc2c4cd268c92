using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Text whose content comes from a localization key. Without a LocalizationManager the key itself
/// is shown. textComponent defaults to the Text on the same object.
/// </summary>
public class LocalizedText : MonoBehaviour
{
    public Text textComponent;

    string m_key;

    Text target
    {
        get
        {
            if (textComponent == null)
                textComponent = GetComponent<Text>();
            return textComponent;
        }
    }

    public string key
    {
        get { return m_key; }
        set
        {
            m_key = value;
            target.text = LocalizationManager._ == null ? value : LocalizationManager._.GetLocalizedText(value);
        }
    }

    /// <summary> Raw text, shown as it is; it clears the key. </summary>
    public string text
    {
        get { return target.text; }
        set
        {
            m_key = null;
            target.text = value;
        }
    }
}
