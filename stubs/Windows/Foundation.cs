// Stand-in for Windows.Foundation's async operations and the WinRT interop extensions
// (AsTask, GetAwaiter, AsStream, OpenStreamForWriteAsync): each operation is backed by a Task,
// and Cancel() cancels the token its work runs with.
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// Only Cancel here; the Windows IAsyncInfo also has Id, Status, ErrorCode and Close.
    /// </summary>
    public interface IAsyncInfo
    {
        void Cancel();
    }

    public interface IAsyncAction : IAsyncInfo
    {
        /// <summary>
        /// Completion, a Task, takes the place of the Windows Completed handler and GetResults,
        /// which these interfaces lack.
        /// </summary>
        Task Completion { get; }
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        Task<TResult> Completion { get; }
    }

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>, IAsyncAction
    {
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        public AsyncOperation(System.Func<CancellationToken, Task<TResult>> work)
        {
            try
            {
                Completion = work(cancellation.Token);
            }
            catch (System.Exception e)
            {
                Completion = Task.FromException<TResult>(e);
            }
        }

        public Task<TResult> Completion { get; }

        Task IAsyncAction.Completion => Completion;

        public void Cancel() => cancellation.Cancel();
    }

    internal static class AsyncOperation
    {
        public static AsyncOperation<T> Run<T>(System.Func<CancellationToken, Task<T>> work) => new AsyncOperation<T>(work);

        public static AsyncOperation<bool> Run(System.Func<CancellationToken, Task> work) =>
            new AsyncOperation<bool>(async token => { await work(token); return true; });

        public static AsyncOperation<T> FromResult<T>(T result) => new AsyncOperation<T>(_ => Task.FromResult(result));
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task AsTask(this IAsyncAction source) => source.Completion;

        public static Task AsTask(this IAsyncAction source, CancellationToken cancellationToken)
        {
            cancellationToken.Register(source.Cancel);
            return source.Completion;
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) => source.Completion;

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken)
        {
            cancellationToken.Register(source.Cancel);
            return source.Completion;
        }

        public static TaskAwaiter GetAwaiter(this IAsyncAction source) => source.Completion.GetAwaiter();

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) => source.Completion.GetAwaiter();
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForWriteAsync(this StorageFile file) =>
            Task.FromResult<Stream>(new FileStream(file.Path, FileMode.OpenOrCreate, FileAccess.ReadWrite));
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        /// <summary>
        /// A stream over the buffer's own bytes: what is written to it lands in the buffer.
        /// </summary>
        public static IO.Stream AsStream(this IBuffer source) => new IO.MemoryStream(((ByteBuffer)source).Bytes, true);
    }
}
