/*
 * Keeps a queue in which an item can wait at most once, for use as a producer-consumer collection.
 * A dictionary keyed by item records what is pending. TryAdd claims the key first and enqueues
 * only if the claim succeeds. TryTake dequeues and then releases the key, so the same item can be
 * added again once it has been taken.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace FileJugglerCore.CustomCollections;

public class NoDuplicatesConcurrentQueue<T> : IProducerConsumerCollection<T>
{
    private readonly ConcurrentDictionary<T, bool> existingElements = new();
    private readonly ConcurrentQueue<T> queue = new();

    public bool TryAdd(T item)
    {
        // The bool value is never read; only the key's presence matters, and TryAdd returns false
        // when the key is already there.
        var wasAdded = existingElements.TryAdd(item, false);

        if (wasAdded)
        {
            this.queue.Enqueue(item);

            return true;
        }

        return false;
    }

    public bool TryTake(out T item)
    {
        if (queue.TryDequeue(out item))
        {
            // Releasing the key after the dequeue is what allows a later TryAdd of the same item
            // to succeed.
            existingElements.TryRemove(item, out var _);
            return true;
        }

        return false;
    }

    public IEnumerator<T> GetEnumerator()
    {
        return queue.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    public T[] ToArray()
    {
        return queue.ToArray();
    }

    public void CopyTo(T[] array, int index)
    {
        queue.CopyTo(array, index);
    }

    public void CopyTo(Array array, int index)
    {
        ((ICollection)queue).CopyTo(array, index);
    }

    public int Count => queue.Count;

    public object SyncRoot => ((ICollection)queue).SyncRoot;

    public bool IsSynchronized => false;
}
