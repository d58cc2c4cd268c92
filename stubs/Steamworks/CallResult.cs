// Stand-in for Steamworks: the handler of one asynchronous call's result.
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// Unlike Steamworks.NET, this one has no Cancel, IsActive or Dispose.
    /// </summary>
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        static readonly Dictionary<ulong, CallResult<T>> waiting = new Dictionary<ulong, CallResult<T>>();
        APIDispatchDelegate func;
        ulong call;

        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>(func);

        public CallResult(APIDispatchDelegate func = null) { this.func = func; }

        /// <summary>Waits for hAPICall's result; a call still waited for is dropped.</summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) this.func = func;
            lock (waiting)
            {
                if (call != 0) waiting.Remove(call);
                call = hAPICall.m_SteamAPICall;
                if (call != 0) waiting[call] = this;
            }
        }

        internal static void Deliver(SteamAPICall_t hAPICall, T result)
        {
            CallResult<T> target;
            lock (waiting)
            {
                if (!waiting.Remove(hAPICall.m_SteamAPICall, out target)) return;
                target.call = 0;
            }
            // Always reports bIOFailure as false, whereas Steamworks can report an I/O failure.
            target.func?.Invoke(result, false);
        }
    }
}
