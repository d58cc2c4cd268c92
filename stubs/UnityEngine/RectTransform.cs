// Stand-in for the Unity engine: RectTransform, the Transform of UI objects.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
    }
}
