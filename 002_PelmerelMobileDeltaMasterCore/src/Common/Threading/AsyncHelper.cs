/*
 * Blocks the caller until an async delegate finishes, then returns its result or rethrows its
 * exception without an AggregateException wrapper.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMaster.Core.Common.Threading
{
    public static class AsyncHelper
    {
        private static readonly TaskFactory MyTaskFactory = new TaskFactory(CancellationToken.None,
            TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        public static TResult RunSync<TResult>(System.Func<Task<TResult>> func)
        {
            // Starting on the default scheduler runs the delegate off the caller's synchronization
            // context, so blocking here does not deadlock on its continuations.
            return MyTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        public static void RunSync(System.Func<Task> func)
        {
            MyTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}
