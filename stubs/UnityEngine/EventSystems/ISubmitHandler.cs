// Stand-in for the Unity engine: ISubmitHandler, called when a UI object is submitted.
namespace UnityEngine.EventSystems
{
    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }
}
