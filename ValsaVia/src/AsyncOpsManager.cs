/*
 * Tracks Windows Runtime async operations and runs each one's completion callback from a polling
 * pass rather than from the operation itself. AddOp queues an operation and, if the
 * JALVANEXMetroBridge singleton has no poll hook, installs PollOps as that hook. PollOps merges
 * queued operations into the active list, fires callbacks for those no longer Started, drops them,
 * and clears the hook once nothing remains. Operations added during a poll go to the pending list,
 * so the active list is never changed while it is being enumerated.
 */
using Windows.Foundation;
using System.Collections.Generic;

namespace ValsaVia
{
    // shim for us to bubble up the ops that the unity garbage collector
    // may clean up while waiting for them
    public sealed class AsyncOpsManager
    {
        private class Operation
        {
            public OnCompleteDelegate m_onComplete;
            public IAsyncInfo m_asyncInfo;
            public bool m_bIsComplete;

            public Operation( IAsyncInfo info, OnCompleteDelegate del )
            {
                m_asyncInfo = info;
                m_onComplete = del;
            }
        }

        List<Operation> m_ops = new List<Operation>();
        /// <summary>
        /// Receives operations from AddOp, including ones that callbacks add during a poll; they
        /// are merged into m_ops at the start of the next poll.
        /// </summary>
        List<Operation> m_pendingOps = new List<Operation>();
        bool m_bPolling;

        public static AsyncOpsManager Instance { get; private set; }
        public AsyncOpsManager()
        {
            Instance = this;
        }

        public void AddOp( IAsyncInfo op, OnCompleteDelegate onCompleteDel )
        {
            if (AutoCreatedSingleton<JALVANEXMetroBridge>.Instance._PollAsyncOps == null)
            {
                AutoCreatedSingleton<JALVANEXMetroBridge>.Instance._PollAsyncOps = this.PollOps;
            }

            m_pendingOps.Add( new Operation( op, onCompleteDel ) );
        }

        static bool IsOpComplete( Operation op )
        {
            return op.m_bIsComplete;
        }

        public void PollOps()
        {
            // A callback that polled again would enumerate m_ops while the outer loop is still
            // enumerating it, so re-entry is refused.
            if (m_bPolling)
                throw new System.InvalidOperationException( "Do not poll from a callback called from another poll method instance" );

            m_bPolling = true;

            if (m_pendingOps.Count > 0)
            {
                m_ops.AddRange( m_pendingOps );
                m_pendingOps.Clear();
            }
            else if (m_ops.Count == 0)
            {
                m_bPolling = false;
                return;
            }

            foreach (var op in m_ops)
            {
                // Completed, Canceled and Error all count as finished. An operation with a null
                // callback is never marked complete and stays in the list.
                if (op.m_asyncInfo.Status != AsyncStatus.Started && op.m_onComplete != null)
                {
                    op.m_bIsComplete = true;
                    op.m_onComplete( op.m_asyncInfo );
                }
            }

            m_ops.RemoveAll( IsOpComplete );
            // The hook is cleared only when both lists are empty; the next AddOp reinstalls it.
            if (m_ops.Count == 0 && m_pendingOps.Count == 0)
            {
                AutoCreatedSingleton<JALVANEXMetroBridge>.Instance._PollAsyncOps = null;
            }

            m_bPolling = false;
        }
    }
}
