using UnityEngine;

/// <summary>
/// Runs coroutines for code that has no MonoBehaviour of its own.
/// </summary>
public class Factotum : MonoBehaviour
{
    static Factotum _instance;

    /// <summary>
    /// Made on first use, on an object of its own that is kept across scenes.
    /// </summary>
    public static Factotum instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("Factotum").AddComponent<Factotum>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }
}
