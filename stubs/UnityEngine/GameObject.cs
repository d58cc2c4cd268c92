// Stand-in for the Unity engine: GameObject, a named, tagged holder of components in the Transform hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps components in a list and the active flag per object, and walks the Transform children
    /// for activation, search, destruction and copying. Objects built with a name enter EngineLoop
    /// at once; copies from CloneTree enter only when Register runs.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        Transform m_transform;
        bool m_activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            Attach(m_transform);
            EngineLoop.objects.Add(this);
        }

        GameObject(bool unregistered) { }

        /// <summary>
        /// Any string is accepted as a tag here, while the engine throws when a tag is set that is
        /// not defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get { return m_transform; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get { return m_activeSelf && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>Activating wakes and enables the components of the newly active hierarchy; deactivating disables them.</summary>
        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool before = activeInHierarchy;
            m_activeSelf = value;
            if (before != activeInHierarchy) Propagate(value);
        }

        internal void Propagate(bool active)
        {
            foreach (Component c in components.ToArray())
                if (!c.destroyed && c.gameObject == this)
                {
                    if (active) c.Activate();
                    else c.Deactivate();
                }
            foreach (Transform child in m_transform.children.ToArray())
                if (child.gameObject.m_activeSelf) child.gameObject.Propagate(active);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>Also adds the components that the type's [RequireComponent] names and this object lacks.</summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponentAttribute r in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
                if (!components.Exists(k => r.type.IsInstanceOfType(k))) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy) c.Activate();
            return c;
        }

        void Attach(Component c)
        {
            c.m_gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
                if (c is T t) found.Add(t);
            foreach (Transform child in m_transform.children)
                child.gameObject.Collect(found, includeInactive);
        }

        /// <summary>The first active GameObject with this name.</summary>
        public static GameObject Find(string name)
        {
            // Only the object's own name is compared here; the engine also reads a name containing
            // '/' as a path down the hierarchy.
            foreach (GameObject go in EngineLoop.objects)
                if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array here, unlike the engine, which
            // throws.
            return EngineLoop.objects.FindAll(go => !go.destroyed && go.tag == tag && go.activeInHierarchy).ToArray();
        }

        /// <summary>Disables, then destroys the components and children, and leaves the parent.</summary>
        internal void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) Propagate(false);
            foreach (Transform child in m_transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in components.ToArray()) c.DestroyNow();
            m_transform.parent?.children.Remove(m_transform);
            destroyed = true;
            EngineLoop.objects.Remove(this);
        }

        /// <summary>An unregistered copy of this object and its children; map gets original to copy for each object.</summary>
        internal GameObject CloneTree(Dictionary<object, object> map)
        {
            var go = new GameObject(true) { name = name, tag = tag, m_activeSelf = m_activeSelf };
            map[this] = go;
            foreach (Component c in components)
            {
                var k = (Component)Activator.CreateInstance(c.GetType(), true);
                k.m_gameObject = go;
                go.components.Add(k);
                map[c] = k;
            }
            go.m_transform = (Transform)map[m_transform];
            foreach (Transform child in m_transform.children) child.gameObject.CloneTree(map);
            return go;
        }

        /// <summary>Enters a copied tree into the scene and wakes it when active.</summary>
        internal void Register()
        {
            foreach (Component c in components)
                if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
            EngineLoop.objects.Add(this);
            foreach (Transform child in m_transform.children) child.gameObject.Register();
            if (m_transform.parent == null && activeInHierarchy) Propagate(true);
        }
    }
}
