// Stand-in for Steamworks: a handler registered for every callback of type T.
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// Lacks the Unregister and Dispose of Steamworks.NET, so a handler stays registered for good.
    /// </summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<Callback<T>> registered = new List<Callback<T>>();
        readonly DispatchDelegate func;

        Callback(DispatchDelegate func) { this.func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            lock (registered) registered.Add(callback);
            return callback;
        }

        internal static void Dispatch(T param)
        {
            Callback<T>[] all;
            lock (registered) all = registered.ToArray();
            foreach (Callback<T> callback in all) callback.func?.Invoke(param);
        }
    }
}
