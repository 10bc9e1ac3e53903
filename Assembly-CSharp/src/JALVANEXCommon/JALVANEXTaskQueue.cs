using System;
using System.Collections.Generic;

namespace JALVANEXCommon
{
    /// <summary>
    /// Runs its tasks one at a time, in the order they were added. A task may finish later (after a
    /// dialog, say): it ends by calling ExecuteNext with its outcome, and that starts the next task.
    /// After the last task the queue reports completion, or an error when any task failed.
    /// </summary>
    public class JALVANEXTaskQueue
    {
        public Action m_onTasksCompleteDelegate;
        public Action m_onTasksErrorDelegate;

        private readonly Queue<Action> m_tasks = new Queue<Action>();
        private bool m_bRunning = false;
        private bool m_bAnyFailed = false;
        private int m_numStarted = 0;

        /// <summary>True while tasks wait to be run.</summary>
        public bool HasTasks
        {
            get { return m_tasks.Count > 0; }
        }

        public void AddTask(Action task)
        {
            m_tasks.Enqueue(task);
        }

        /// <summary>
        /// Runs the first task. While the queue is already running this does nothing: the tasks
        /// added meanwhile run in their turn.
        /// </summary>
        public void StartTasks()
        {
            if (m_bRunning)
            {
                return;
            }

            m_bRunning = true;
            m_bAnyFailed = false;
            RunNext();
        }

        /// <summary>
        /// The running task is done; a false outcome marks the batch as failed, but the remaining
        /// tasks still run.
        /// </summary>
        public void ExecuteNext(bool success)
        {
            if (!m_bRunning)
            {
                Debug.LogWarning("JALVANEXTaskQueue: ExecuteNext called with no task running");
                return;
            }

            if (!success)
            {
                m_bAnyFailed = true;
            }

            RunNext();
        }

        private void RunNext()
        {
            if (m_tasks.Count == 0)
            {
                m_bRunning = false;

                Action onDone = m_bAnyFailed ? m_onTasksErrorDelegate : m_onTasksCompleteDelegate;
                if (onDone != null)
                {
                    onDone();
                }
                return;
            }

            Action task = m_tasks.Dequeue();
            int taskNum = ++m_numStarted;
            try
            {
                task();
            }
            catch (Exception e)
            {
                Debug.LogError("JALVANEXTaskQueue: task failed: " + e.Message);
                // A task that throws counts as failed, and the queue moves on unless the task had
                // already reported its end.
                if (taskNum == m_numStarted && m_bRunning)
                {
                    m_bAnyFailed = true;
                    RunNext();
                }
            }
        }
    }
}
