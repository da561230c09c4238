/*
 * Keeps a target list in step with an ObservableCollection by converting each source item with
 * ConvertItem and mirroring every add, remove, move, replace and reset on the target. Source items
 * that convert to null have no entry in target, so TargetIndex turns a source index into a target
 * index by reconverting the items before it. ConvertItem must be set before the source first
 * changes. It must also give the same null or non-null answer for an item every time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace FileJugglerCore.CustomCollections
{
    public class ObservableCollectionMapper<TSource, TTarget>
    {
        private ObservableCollection<TSource> source;
        private IList<TTarget> target;

        public ObservableCollectionMapper(ObservableCollection<TSource> source, IList<TTarget> target)
        {
            this.source = source ?? throw new ArgumentNullException("Source IList must not be null");
            this.target = target ?? throw new ArgumentNullException("Target ObservableCollection must not be null");
            source.CollectionChanged += SourceCollectionChanged;
        }

        public Func<TSource, TTarget> ConvertItem { get; set; }

        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Move:
                    Move(e);
                    break;
                case NotifyCollectionChangedAction.Add:
                    Add(e);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    Remove(e);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    Replace(e);
                    break;
                // Reset, and any action not listed above, rebuilds target from scratch.
                default: // NotifyCollectionChangedAction.Reset:
                    Reset(e);
                    break;
            }
        }


        public void Move(NotifyCollectionChangedEventArgs e)
        {
            // A Move carries one old item and one new item with both indexes, which is what
            // Replace handles.
            Replace(e);
        }

        public void Add(NotifyCollectionChangedEventArgs e)
        {
            foreach (TSource newItem in e.NewItems)
            {
                // A NewStartingIndex of -1 means no position was given, so the converted item is
                // appended.
                if (e.NewStartingIndex > -1)
                {
                    var copy = ConvertInternal(newItem);
                    if (copy != null) target.Insert(TargetIndex(e.NewStartingIndex), copy);
                }
                else
                {
                    var copy = ConvertInternal(newItem);
                    if (copy != null) target.Add(copy);
                }
            }
        }

        public void Remove(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems.Count > 1)
            {
                throw new NotImplementedException("Handling of multiple removes not implemented");
            }

            // The removed item is converted again only to learn whether it had an entry in target.
            // Source no longer holds it when the event fires, so TargetIndex over the items before
            // OldStartingIndex gives its target position.
            var copy = ConvertInternal((TSource)e.OldItems[0]);
            if (copy != null) target.RemoveAt(TargetIndex(e.OldStartingIndex));
        }

        public void Replace(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems.Count > 1 || e.NewItems.Count > 1)
            {
                throw new NotImplementedException("Handling of multiple removes not implemented");
            }

            if (e.OldStartingIndex == -1 || e.NewStartingIndex == -1)
            {
                throw new NotImplementedException("Expecting item indexes");
            }

            var copy = ConvertInternal((TSource)e.OldItems[0]);
            // After a move to a lower index the moved item stands before its old place in source.
            var oldIndex = e.NewStartingIndex < e.OldStartingIndex ? TargetIndex(e.OldStartingIndex + 1) - (copy != null ? 1 : 0) : TargetIndex(e.OldStartingIndex);
            // Example with no null conversions: moving X from 3 to 1 turns source a,b,c,X,d into
            // a,X,b,c,d while target still holds X at 3. TargetIndex(4) counts a, X, b, c as 4,
            // and subtracting X itself gives 3.
            if (copy != null) target.RemoveAt(oldIndex);
            var newCopy = ConvertInternal((TSource)e.NewItems[0]);
            // Reinsertion counts the source items before the new index. In the example,
            // TargetIndex(1) counts only a, so X goes back in at 1.
            if (newCopy != null) target.Insert(TargetIndex(e.NewStartingIndex), newCopy);
        }

        /// <summary>
        /// The index in target of the source item at sourceIndex: the source items before it that
        /// convert to null are not in target.
        /// </summary>
        private int TargetIndex(int sourceIndex)
        {
            var targetIndex = 0;
            for (var i = 0; i < sourceIndex; i++)
            {
                // Each call converts up to sourceIndex items, so every event costs conversions in
                // proportion to its index.
                if (ConvertInternal(source[i]) != null) targetIndex++;
            }
            return targetIndex;
        }

        public void Reset(NotifyCollectionChangedEventArgs e)
        {
            target.Clear();
            foreach (var item in source)
            {
                var copy = ConvertInternal(item);
                if (copy != null) target.Add(copy);
            }
        }

        [SuppressMessage("Minor Code Smell", "S2221:\"Exception\" should not be caught when not required by called methods", Justification = "<Pending>")]
        private TTarget ConvertInternal(TSource item)
        {
            if (ConvertItem != null) return ConvertItem(item);

            throw new Exception($"ConvertItem not implemented. Cannot convert {typeof(TSource).Name} to {typeof(TTarget).Name}.");
        }
    }
}
