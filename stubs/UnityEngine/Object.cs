// Stand-in for the Unity engine: Object, the base of engine objects (destroyed objects compare equal to null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Makes destroyed objects compare equal to null, queues Destroy for EngineLoop, and copies
    /// GameObject trees by reflection over serialized fields, remapping references through the
    /// original-to-copy map from CloneTree.
    /// </summary>
    public class Object
    {
        string m_name;
        internal bool destroyed;
        internal bool destroyPending;
        internal bool keptOnLoad;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return o is Object u ? this == u : o == null && destroyed; }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        /// <summary>Destroys the object at the end of the current frame (see EngineLoop.Frame).</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.destroyPending) return;
            obj.destroyPending = true;
            EngineLoop.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.DestroyNow();
            else obj.destroyed = true;
        }

        /// <summary>The target's GameObject survives SceneManager.LoadScene.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Unlike the engine, which only keeps root objects and warns for a child, this marks
            // any GameObject, parented or not.
            if (go != null) go.keptOnLoad = true;
        }

        /// <summary>
        /// Copies a GameObject with its children and components (or the GameObject of a component,
        /// returning the copied component); other objects are copied field by field.
        /// As in the engine, each component copy is constructed anew and gets the original's
        /// serialized fields, with references into the copied hierarchy pointed at the copies.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.destroyPending = false;
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = src.CloneTree(map);
            foreach (KeyValuePair<object, object> kv in map)
                if (kv.Key is Component c) CopyFields(c, kv.Value, typeof(Object), map, 0);
            root.transform.m_parent = null;
            root.name = src.name + "(Clone)";
            root.Register();
            return (T)map[original];
        }

        static readonly Assembly s_engine = typeof(Object).Assembly;

        static void CopyFields(object from, object to, Type stop, Dictionary<object, object> map, int depth)
        {
            for (Type t = from.GetType(); t != stop && t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && (t.Assembly == s_engine
                        || (f.IsPublic || f.IsDefined(typeof(SerializeFieldAttribute))) && !f.IsInitOnly && Serializable(f.FieldType)))
                        f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        /// <summary>Engine objects map to their copies; lists, arrays and [Serializable] classes are copied; events start empty.</summary>
        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object) return map.TryGetValue(v, out object n) ? n : v;
            // A copied event gets none of the original's listeners here; the engine keeps
            // persistent listeners set in the inspector and drops only runtime ones.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType());
            if (depth > 10) return null;
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (v is IList list && IsList(v.GetType()))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) copy.Add(CopyValue(e, map, depth + 1));
                return copy;
            }
            if (v.GetType().Assembly == s_engine || !Serializable(v.GetType())) return v;
            Type type = v.GetType();
            object o = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, o, typeof(object), map, depth + 1);
            return o;
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (IsList(t)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.Assembly == s_engine || t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }
    }
}
