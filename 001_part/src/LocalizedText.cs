using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Text whose content comes from a localization key.
/// </summary>
public class LocalizedText : MonoBehaviour
{
    public Text textComponent;

    public string key
    {
        get { throw new NotImplementedException("#10"); }
        set { throw new NotImplementedException("#10"); }
    }

    public string text
    {
        get { throw new NotImplementedException("#10"); }
        set { throw new NotImplementedException("#10"); }
    }
}
