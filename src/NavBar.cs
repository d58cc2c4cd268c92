using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The bottom bar of shortcut buttons.
/// </summary>
public class NavBar : MonoBehaviour
{
    public static NavBar _;

    public NavButton backButton;
    public UnityAction<InputSource> goBackDelegate;

    void Awake()
    {
        _ = this;
    }
}
