// Stand-in for Steamworks: the queue of call results and callbacks that SteamAPI.RunCallbacks delivers.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Steamworks
{
    internal static class CallbackDispatcher
    {
        static readonly List<Action> queue = new List<Action>();
        static long lastCall;

        internal static void Enqueue(Action action) { lock (queue) queue.Add(action); }

        /// <summary>Answers a new asynchronous call with result at the next RunCallbacks.</summary>
        internal static SteamAPICall_t Complete<T>(T result)
        {
            SteamAPICall_t call = (SteamAPICall_t)(ulong)Interlocked.Increment(ref lastCall);
            Enqueue(() => CallResult<T>.Deliver(call, result));
            return call;
        }

        internal static void Post<T>(T callback) => Enqueue(() => Callback<T>.Dispatch(callback));

        /// <summary>Runs what was queued before this call; what the handlers queue waits for the next run.</summary>
        internal static void Run()
        {
            Action[] due;
            lock (queue) { due = queue.ToArray(); queue.Clear(); }
            foreach (Action action in due) action();
        }

        internal static void Clear() { lock (queue) queue.Clear(); }
    }
}
