using UnityEngine;

/// <summary>
/// A busy spinner turning about its z axis. Stop(false) lets it finish the turn it is in and come
/// to rest upright; Stop(true) sets it upright at once.
/// </summary>
public class SpinningCircle : MonoBehaviour
{
    public float degreesPerSecond = 360f;

    float m_angle;
    bool m_spinning;
    bool m_stopping;

    public void Play()
    {
        m_spinning = true;
        m_stopping = false;
    }

    public void Stop(bool instant)
    {
        m_stopping = !instant && m_spinning;
        if (instant)
        {
            m_spinning = false;
            m_angle = 0f;
            transform.localRotation = Quaternion.identity;
        }
    }

    void Update()
    {
        if (!m_spinning)
            return;
        m_angle += degreesPerSecond * Time.deltaTime;
        if (m_stopping && m_angle >= 360f)
        {
            m_spinning = m_stopping = false;
            m_angle = 0f;
        }
        m_angle %= 360f;
        transform.localRotation = Quaternion.Euler(0f, 0f, -m_angle);
    }
}
