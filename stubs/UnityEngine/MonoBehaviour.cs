// Stand-in for the Unity engine: MonoBehaviour, a scripted component whose message methods the engine calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Uses the awoken, started and onEnabledCalled flags so that Awake and OnEnable fire at most
    /// once per activation in the engine's order when GameObject activates, disables or destroys
    /// the component. Message methods are found by reflection per type and name and cached,
    /// including a null entry for a missing method.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, onEnabledCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.coroutines)
                if (c.owner == this) c.done = true;
        }

        internal override void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (enabled && !onEnabledCalled)
            {
                onEnabledCalled = true;
                Call("OnEnable");
            }
        }

        internal override void Deactivate()
        {
            StopAllCoroutines();
            if (onEnabledCalled)
            {
                onEnabledCalled = false;
                Call("OnDisable");
            }
        }

        internal override void EnabledChanged()
        {
            if (enabled && awoken && gameObject.activeInHierarchy && !onEnabledCalled)
            {
                onEnabledCalled = true;
                Call("OnEnable");
            }
            else if (!enabled && onEnabledCalled)
            {
                onEnabledCalled = false;
                Call("OnDisable");
            }
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            Deactivate();
            if (awoken) Call("OnDestroy");
            base.DestroyNow();
        }

        /// <summary>Start once, before the first update; an IEnumerator Start runs as a coroutine.</summary>
        internal void RunStart()
        {
            started = true;
            if (Call("Start") is IEnumerator e) StartCoroutine(e);
        }

        static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls the parameterless message method of that name, public or not, declared here or in a base class.</summary>
        internal object Call(string message)
        {
            MethodInfo m = Lookup(GetType(), message);
            if (m == null) return null;
            try
            {
                return m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception ex)
            {
                // As in the engine, a failing message is reported and the frame goes on.
                Debug.LogException(ex);
                return null;
            }
        }

        static MethodInfo Lookup(Type type, string message)
        {
            if (s_messages.TryGetValue((type, message), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return s_messages[(type, message)] = m;
        }
    }
}
