/*
 * An ObservableCollection that takes many items at once while raising one set of change
 * notifications rather than one per item.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace FileJugglerCore.CustomCollections
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> range)
        {
            foreach (var item in range)
            {
                // Adding to Items skips the per-item events. The Count, indexer and Reset
                // notifications afterwards tell listeners to reread everything, even when range is
                // empty.
                this.Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void ReplaceRange(IEnumerable<T> range)
        {
            this.Items.Clear();
            AddRange(range);
        }
    }
}
