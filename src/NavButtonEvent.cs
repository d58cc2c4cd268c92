/*
 * Serializable Unity event that passes an InputSource to each of its listeners.
 */
using UnityEngine.Events;

[System.Serializable]
public class NavButtonEvent : UnityEvent<InputSource>
{
}
