// Stand-in for the Unity engine: CanvasGroup, the opacity of a UI subtree.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        float m_alpha = 1f;

        public float alpha { get { return m_alpha; } set { m_alpha = Mathf.Clamp01(value); } }
    }
}
