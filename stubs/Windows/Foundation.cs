// Stand-in for Windows' Bluetooth LE API and the keyboard: the asynchronous operation and event types.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public enum AsyncStatus
    {
        Completed
    }

    public interface IAsyncOperation<TResult>
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }

        TResult GetResults();

        TaskAwaiter<TResult> GetAwaiter();
    }

    /// <summary>
    /// An operation whose result is worked out when it is made, so it has always finished.
    /// </summary>
    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly TResult result;
        private AsyncOperationCompletedHandler<TResult> completed;

        internal AsyncOperation(TResult result)
        {
            this.result = result;
        }

        /// <summary>
        /// A handler assigned after the operation finished is called at once.
        /// </summary>
        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get { return completed; }
            set
            {
                completed = value;
                value(this, AsyncStatus.Completed);
            }
        }

        public TResult GetResults()
        {
            return result;
        }

        public TaskAwaiter<TResult> GetAwaiter()
        {
            return Task.FromResult(result).GetAwaiter();
        }
    }
}
