// Stand-in for the Unity engine: IEventSystemHandler, the base of UI event handler interfaces.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
}
