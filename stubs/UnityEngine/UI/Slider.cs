// Stand-in for the Unity engine: Slider, a control holding a value between minValue and maxValue.
namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        float m_value;

        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;
        public virtual float value { get { return m_value; } set { m_value = Mathf.Clamp(value, minValue, maxValue); } }
    }
}
