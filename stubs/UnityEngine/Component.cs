// Stand-in for the Unity engine: Component, a part attached to a GameObject.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

        /// <summary>Called when the GameObject becomes active in the hierarchy (or on adding to an active one).</summary>
        internal virtual void Activate() { }
        internal virtual void Deactivate() { }

        internal virtual void DestroyNow()
        {
            if (destroyed) return;
            m_gameObject.components.Remove(this);
            destroyed = true;
        }

    }
}
