// Stand-in for the Unity engine: BaseEventData, the data passed to UI event handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }
}
