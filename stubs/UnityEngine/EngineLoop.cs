// Stand-in for the Unity engine: EngineLoop (stand-in only), the player loop that runs one frame per call.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();

        /// <summary>
        /// One frame of Time.fixedDeltaTime: input, Start for new behaviours, FixedUpdate, physics,
        /// Update, coroutines, LateUpdate, then the destroys asked for during the frame.
        /// </summary>
        public static void Frame()
        {
            Time.frameCount++;
            Time.deltaTime = Time.fixedDeltaTime;
            Time.now += Time.fixedDeltaTime;
            Input.BeginFrame(Time.frameCount);

            RunStarts();
            Send("FixedUpdate");
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is Rigidbody rb) rb.Step(Time.fixedDeltaTime);
            RunStarts();
            Send("Update");
            foreach (Coroutine c in coroutines.ToArray()) c.Update();
            coroutines.RemoveAll(c => c.done);
            Send("LateUpdate");
            DestroyPending();
            behaviours.RemoveAll(b => b.destroyed);
        }

        /// <summary>Destroys every object at once and sets the clock and the input back to zero.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) Object.DestroyImmediate(go);
            foreach (Object o in pendingDestroy) o.destroyed = true;
            pendingDestroy.Clear();
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            Time.now = 0;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            Time.clock.Restart();
            Input.Clear();
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.started && !b.destroyed && b.awoken && b.isActiveAndEnabled) b.RunStart();
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && !b.destroyed && b.isActiveAndEnabled) b.Call(message);
        }

        static void DestroyPending()
        {
            // OnDestroy may ask for more destroys; they happen in this same pass.
            for (int i = 0; i < pendingDestroy.Count; i++) Object.DestroyImmediate(pendingDestroy[i]);
            pendingDestroy.Clear();
        }
    }
}
