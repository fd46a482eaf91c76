/*
 * Keeps an ordered list of distinct items, each serving as its own key, where Add skips duplicates
 * and Pop removes and returns the item at an index.
 */
using System.Collections.ObjectModel;

namespace Dravinor.Collections
{
    public class IndexedSet<T> : KeyedCollection<T, T>
    {
        protected override T GetKeyForItem(T item) => item;

        public void Add(T item)
        {
            if (!Contains(item))
            {
                base.Add(item);
            }
        }

        public T Pop(int index)
        {
            T item = this[index];
            RemoveAt(index);
            return item;
        }
    }
}
