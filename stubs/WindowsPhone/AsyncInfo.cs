// Stand-in for WinRT's Windows.Foundation async operations: an operation runs its work (at once or as a
// Task) and its Status moves from Started to Completed, Error or Canceled when the work ends. Also the
// System extensions that await an action (AsTask, GetAwaiter) and turn a Task into an operation
// (AsAsyncOperation).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started = 0,
        Completed = 1,
        Canceled = 2,
        Error = 3
    }

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);
    public delegate void AsyncActionCompletedHandler(IAsyncAction asyncInfo, AsyncStatus asyncStatus);

    public interface IAsyncInfo
    {
        uint Id { get; }
        AsyncStatus Status { get; }
        Exception ErrorCode { get; }
        void Cancel();
        void Close();
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        TResult GetResults();
    }

    public interface IAsyncAction : IAsyncInfo
    {
        AsyncActionCompletedHandler Completed { get; set; }
        void GetResults();
    }

    /// <summary>The state shared by operations and actions: a Task that does the work.</summary>
    internal abstract class AsyncInfoBase : IAsyncInfo
    {
        private static int ms_lastId;
        private readonly CancellationTokenSource m_cancel;
        private readonly object m_lock = new object();
        private bool m_handlerSet;
        private bool m_handlerCalled;

        protected AsyncInfoBase(Task task, CancellationTokenSource cancel)
        {
            Task = task;
            m_cancel = cancel;
            Id = (uint)Interlocked.Increment(ref ms_lastId);
            task.ContinueWith(t => CallHandler(), TaskContinuationOptions.ExecuteSynchronously);
        }

        public Task Task { get; private set; }

        public uint Id { get; private set; }

        public AsyncStatus Status
        {
            get
            {
                switch (Task.Status)
                {
                    case TaskStatus.RanToCompletion:
                        return AsyncStatus.Completed;
                    case TaskStatus.Faulted:
                        return AsyncStatus.Error;
                    case TaskStatus.Canceled:
                        return AsyncStatus.Canceled;
                    default:
                        return AsyncStatus.Started;
                }
            }
        }

        public Exception ErrorCode
        {
            get { return Task.IsFaulted ? Task.Exception.InnerException : null; }
        }

        public void Cancel()
        {
            if (m_cancel != null && !Task.IsCompleted)
            {
                m_cancel.Cancel();
            }
        }

        /// <summary>
        /// Close does nothing here, unlike WinRT, where closing an operation ends its life and
        /// later calls on it fail.
        /// </summary>
        public void Close()
        {
        }

        protected void SetHandler()
        {
            lock (m_lock)
            {
                if (m_handlerSet)
                {
                    throw new InvalidOperationException("The Completed handler may be set only once.");
                }
                m_handlerSet = true;
            }
            CallHandler();
        }

        private void CallHandler()
        {
            lock (m_lock)
            {
                if (!m_handlerSet || !Task.IsCompleted || m_handlerCalled)
                {
                    return;
                }
                m_handlerCalled = true;
            }
            OnCompleted();
        }

        protected abstract void OnCompleted();

        protected void ThrowUnlessCompleted()
        {
            switch (Status)
            {
                case AsyncStatus.Completed:
                    return;
                case AsyncStatus.Error:
                    ExceptionDispatchInfo.Capture(ErrorCode).Throw();
                    return;
                case AsyncStatus.Canceled:
                    throw new OperationCanceledException();
                default:
                    throw new InvalidOperationException("The operation has not finished.");
            }
        }
    }

    internal sealed class AsyncOperation<TResult> : AsyncInfoBase, IAsyncOperation<TResult>
    {
        private AsyncOperationCompletedHandler<TResult> m_completed;

        public AsyncOperation(Task<TResult> task, CancellationTokenSource cancel = null) : base(task, cancel)
        {
        }

        /// <summary>Runs the work now: the operation is Completed with its result, or Error with what it threw.</summary>
        public static AsyncOperation<TResult> Run(Func<TResult> work)
        {
            try
            {
                return new AsyncOperation<TResult>(Task.FromResult(work()));
            }
            catch (Exception e)
            {
                return new AsyncOperation<TResult>(Task.FromException<TResult>(e));
            }
        }

        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get { return m_completed; }
            set
            {
                m_completed = value;
                SetHandler();
            }
        }

        public TResult GetResults()
        {
            ThrowUnlessCompleted();
            return ((Task<TResult>)Task).Result;
        }

        protected override void OnCompleted()
        {
            if (m_completed != null)
            {
                m_completed(this, Status);
            }
        }
    }

    internal sealed class AsyncAction : AsyncInfoBase, IAsyncAction
    {
        private AsyncActionCompletedHandler m_completed;

        public AsyncAction(Task task, CancellationTokenSource cancel = null) : base(task, cancel)
        {
        }

        /// <summary>Runs the work now: the action is Completed, or Error with what it threw.</summary>
        public static AsyncAction Run(Action work)
        {
            try
            {
                work();
                return new AsyncAction(Task.CompletedTask);
            }
            catch (Exception e)
            {
                return new AsyncAction(Task.FromException(e));
            }
        }

        public AsyncActionCompletedHandler Completed
        {
            get { return m_completed; }
            set
            {
                m_completed = value;
                SetHandler();
            }
        }

        public void GetResults()
        {
            ThrowUnlessCompleted();
        }

        protected override void OnCompleted()
        {
            if (m_completed != null)
            {
                m_completed(this, Status);
            }
        }
    }
}

namespace System
{
    using global::Windows.Foundation;

    public static class WindowsRuntimeSystemExtensions
    {
        public static Task AsTask(this IAsyncAction source)
        {
            var own = source as AsyncInfoBase;
            if (own != null)
            {
                return own.Task;
            }
            var done = new TaskCompletionSource<bool>();
            source.Completed = (op, status) =>
            {
                if (status == AsyncStatus.Completed)
                {
                    done.SetResult(true);
                }
                else if (status == AsyncStatus.Error)
                {
                    done.SetException(op.ErrorCode);
                }
                else
                {
                    done.SetCanceled();
                }
            };
            return done.Task;
        }

        /// <summary>
        /// AsTask and GetAwaiter exist here only for IAsyncAction, while the .NET class of this
        /// name also has them for IAsyncOperation&lt;TResult&gt;, along with overloads that take a
        /// CancellationToken.
        /// </summary>
        public static TaskAwaiter GetAwaiter(this IAsyncAction source)
        {
            return source.AsTask().GetAwaiter();
        }

        public static IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> source)
        {
            return new AsyncOperation<TResult>(source);
        }
    }
}
