/*
 * Base for a queue whose items a subclass handles in ProcessItems on a dedicated worker thread.
 * The constructor creates blocking collections for items to add and items to remove, plus a work
 * list, then starts that thread on Run.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace FileJugglerCore.CustomCollections
{
    public abstract class ThreadedWorkQueue<T>
    {
        private BlockingCollection<T> addCollection;
        private BlockingCollection<T> removeCollection;
        private List<T> workList;
        private Thread workThread;

        public ThreadedWorkQueue()
        {
            addCollection = new BlockingCollection<T>();
            removeCollection = new BlockingCollection<T>();
            workList = new List<T>();

            // The thread runs in the background at lowest priority with an en-US UI culture, so it
            // does not keep the process alive.
            workThread = new Thread(new ThreadStart(this.Run));
            workThread.CurrentUICulture = new CultureInfo("en-US");
            workThread.IsBackground = true;
            workThread.Priority = ThreadPriority.Lowest;
            workThread.Start();
        }

        protected abstract void ProcessItems(IEnumerable<T> items);

        public void Add(T item)
        {
            addCollection.Add(item);
        }

        public void AddRange(IEnumerable<T> items)
        {
        }

        public void Remove(T item)
        {
        }

        public void RemoveRange(IEnumerable<T> items)
        {
        }

        private void Run()
        {

        }

    }
}
