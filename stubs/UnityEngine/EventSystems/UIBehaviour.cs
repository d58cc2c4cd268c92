// Stand-in for the Unity engine: UIBehaviour, the base of UI components (Awake overridable).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
    }
}
