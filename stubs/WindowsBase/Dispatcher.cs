// Stand-in for the Dispatcher of WPF's WindowsBase assembly (Mono's own throws for BeginInvoke):
// one work queue per thread, run by Dispatcher.Run on that thread until InvokeShutdown.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        [ThreadStatic] private static Dispatcher current;

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread = Thread.CurrentThread;

        private Dispatcher()
        {
        }

        public static Dispatcher CurrentDispatcher => current ??= new Dispatcher();

        /// <summary>
        /// Runs the action at once on the dispatcher's own thread (or once it is shut down); from
        /// any other thread it waits until the loop has run it, and throws what the action threw.
        /// </summary>
        public void Invoke(Action callback)
        {
            if (Thread.CurrentThread == thread || queue.IsAddingCompleted)
            {
                callback();
                return;
            }

            Exception error = null;
            using var done = new ManualResetEventSlim();
            queue.Add(() =>
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
            if (error != null)
                throw new System.Reflection.TargetInvocationException(error);
        }

        /// <summary>
        /// Queues the call for the loop; after shutdown nothing is queued.
        /// </summary>
        public void BeginInvoke(Delegate method, params object[] args)
        {
            if (!queue.IsAddingCompleted)
                queue.Add(() => method.DynamicInvoke(args));
        }

        /// <summary>
        /// Runs the current thread's queue until InvokeShutdown is called.
        /// </summary>
        public static void Run()
        {
            foreach (var action in CurrentDispatcher.queue.GetConsumingEnumerable())
                action();
        }

        public void InvokeShutdown()
        {
            queue.CompleteAdding();
        }
    }
}
