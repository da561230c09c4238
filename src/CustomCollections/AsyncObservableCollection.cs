using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace FileJugglerCore.CustomCollections
{
    /// <summary>
    /// An observable collection that may be changed from any thread: its events are raised on the
    /// synchronization context of the thread that created it, when that thread has one.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            RaiseOnCreatingContext(() => base.OnCollectionChanged(e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            RaiseOnCreatingContext(() => base.OnPropertyChanged(e));
        }

        private void RaiseOnCreatingContext(System.Action raise)
        {
            if (synchronizationContext == null || SynchronizationContext.Current == synchronizationContext)
                raise();
            else
                synchronizationContext.Send(_ => raise(), null);
        }
    }
}
