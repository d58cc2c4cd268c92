// Stand-in for the Unity engine: UnityAction, a parameterless callback.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
