// Stand-in for the Unity engine: Slider, a control holding a value between 0 and 1.
namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        float m_value;

        const float minValue = 0f;
        const float maxValue = 1f;
        public virtual float value { get { return m_value; } set { m_value = Mathf.Clamp(value, minValue, maxValue); } }
    }
}
