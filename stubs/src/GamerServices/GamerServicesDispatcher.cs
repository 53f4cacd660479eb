// Stand-in for XNA 4.0's GamerServicesDispatcher (pump of the Xbox LIVE services): Initialize
// signs in one local profile, and Update completes the asynchronous calls begun before it.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class GamerServicesDispatcher
    {
        private static bool s_bIsInitialized;
        private static List<CAsyncResult> s_Pending = new List<CAsyncResult>();

        public static IntPtr WindowHandle { get; set; }

        public static bool IsInitialized { get { return s_bIsInitialized; } }

        /// <summary>
        /// Signs in the one local profile as player one, named by the user's login name, and
        /// raises SignedInGamer.SignedIn for it. A second call does nothing.
        /// </summary>
        public static void Initialize(IServiceProvider services)
        {
            if (s_bIsInitialized)
            {
                return;
            }
            s_bIsInitialized = true;

            SignedInGamer.SignIn(new SignedInGamer(Environment.UserName, PlayerIndex.One));
        }

        /// <summary>
        /// Completes every call begun before this Update; calls begun from a callback wait for the
        /// next Update.
        /// </summary>
        public static void Update()
        {
            // Most frames have nothing pending: no new list is made for them.
            if (s_Pending.Count == 0)
            {
                return;
            }

            List<CAsyncResult> ready = s_Pending;
            s_Pending = new List<CAsyncResult>();

            foreach (CAsyncResult r in ready)
            {
                r.Complete();
            }
        }

        /// <summary>
        /// Begins a call whose work runs, and whose callback is called, on a later Update.
        /// </summary>
        internal static IAsyncResult BeginOnUpdate(Func<object> fnWork, AsyncCallback callback, object state)
        {
            CAsyncResult r = new CAsyncResult(fnWork, callback, state);
            s_Pending.Add(r);
            return r;
        }
    }
}
