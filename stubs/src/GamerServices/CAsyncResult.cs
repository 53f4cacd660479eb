// Stand-in helper (no XNA counterpart): the IAsyncResult that the stand-in's Begin calls return.
// The work runs when the result completes: on a later GamerServicesDispatcher.Update, or on a
// worker thread for a storage container.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal class CAsyncResult : IAsyncResult
    {
        private readonly Func<object> m_fnWork;
        private readonly AsyncCallback m_Callback;
        private readonly object m_State;
        private readonly ManualResetEvent m_WaitHandle = new ManualResetEvent(false);
        private volatile bool m_bCompleted;
        private object m_Result;
        private Exception m_Exception;

        internal CAsyncResult(Func<object> fnWork, AsyncCallback callback, object state)
        {
            m_fnWork = fnWork;
            m_Callback = callback;
            m_State = state;
        }

        public object AsyncState { get { return m_State; } }
        public WaitHandle AsyncWaitHandle { get { return m_WaitHandle; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get { return m_bCompleted; } }

        /// <summary>
        /// Runs the work, signals the wait handle and then calls the callback. An exception from
        /// the work is kept and thrown again by End.
        /// </summary>
        internal void Complete()
        {
            try
            {
                m_Result = m_fnWork();
            }
            catch (Exception e)
            {
                m_Exception = e;
            }
            m_bCompleted = true;
            m_WaitHandle.Set();

            if (m_Callback != null)
            {
                m_Callback(this);
            }
        }

        /// <summary>
        /// Blocks until the result completes, as XNA's End calls do.
        /// </summary>
        internal static object End(IAsyncResult result)
        {
            CAsyncResult r = (CAsyncResult)result;
            if (!r.m_bCompleted)
            {
                r.m_WaitHandle.WaitOne();
            }
            if (r.m_Exception != null)
            {
                throw r.m_Exception;
            }
            return r.m_Result;
        }
    }
}
