// Stand-in for the WP8 Unity player's UnityApp: work handed to the app (Unity's) thread runs at the
// start of the next frame.
using System;
using System.Collections.Generic;

namespace UnityPlayer
{
    public static class UnityApp
    {
        private static readonly Queue<Action> ms_pending = new Queue<Action>();

        public static void BeginInvoke(Action callback)
        {
            lock (ms_pending)
            {
                ms_pending.Enqueue(callback);
            }
        }

        /// <summary>Runs what was handed to the app thread, including what that work hands on.</summary>
        internal static void RunPending()
        {
            while (true)
            {
                Action next;
                lock (ms_pending)
                {
                    if (ms_pending.Count == 0)
                    {
                        return;
                    }
                    next = ms_pending.Dequeue();
                }
                next();
            }
        }
    }
}
