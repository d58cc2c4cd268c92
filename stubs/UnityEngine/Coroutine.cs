// Stand-in for the Unity engine: Coroutine, an IEnumerator stepped once a frame by its MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        double resumeAt;
        Coroutine waitFor;
        int lastFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Steps when its wait is over and it has not yet stepped this frame.</summary>
        internal void Update()
        {
            if (done || lastFrame == Time.frameCount || Time.now + 1e-9 < resumeAt) return;
            if (waitFor != null && !waitFor.done) return;
            Step();
        }

        /// <summary>
        /// Runs to the next yield: null (or anything else) waits a frame, WaitForSeconds waits on the
        /// game clock, a Coroutine waits for it to end, an IEnumerator runs nested inside this one.
        /// </summary>
        internal void Step()
        {
            lastFrame = Time.frameCount;
            waitFor = null;
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                IEnumerator e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); done = true; return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is WaitForSeconds w) resumeAt = Time.now + w.seconds;
                else if (y is Coroutine c) waitFor = c;
                return;
            }
        }
    }
}
