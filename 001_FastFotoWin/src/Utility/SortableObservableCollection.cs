using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using FastFotoCore;

namespace FastFotoWin.Utility
{
    ///<summary>
    /// Supports a very light flavor of sorting. I.e. is it very simple to sort, but due to underlying
    /// nature if you do a lot of change over time, the collection will become out of order.
    ///</summary>
    public class SortableObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        ///<summary>
        /// A sync object. Does not need to be held for returning the
        /// enumerator, but needs to be held for any adding, deleting, or sorting of the collection.
        ///</summary>
        public readonly object modifySyncObject = new object();

        public readonly object syncLoad = new object();

        private void ApplySort(IEnumerable<T> sortedItems)
        {
            // The sort is snapshotted under the lock so the ordering is computed once, off the
            // screen thread, against a stable set of items.
            List<T> sortedItemsList;
            lock (modifySyncObject)
            {
                sortedItemsList = sortedItems.ToList();
            }
            // Moves raise collection-changed events that bound views handle, so they run on the
            // screen thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (var item in sortedItemsList)
                {
                    // The lock is taken per item rather than around the whole loop, so other
                    // threads can add or remove between moves; that is why the index checks below
                    // exist.
                    lock (modifySyncObject)
                    {
                        try
                        {
                            // Both indexes are looked up by value, so with duplicate items each
                            // copy resolves to the first match and only that one is moved.
                            int originalIndex = IndexOf(item);
                            int newIndex = sortedItemsList.IndexOf(item);

                            // Items added or removed since the snapshot can put either index out
                            // of range or at -1; those items are skipped instead of moved.
                            if (originalIndex != newIndex &&
                                originalIndex >= 0 && originalIndex < Count &&
                                newIndex >= 0 && newIndex < Count)
                            {
                                Move(originalIndex, newIndex);
                            }
                        }
                        catch
                        {
                            // A failed move leaves the collection partly sorted; the loop carries
                            // on with the next item.
                            Log.Warn("photo_collection", "Could not sort items");
                        }
                    }
                }
            }
            );
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            switch (direction)
            {
                case ListSortDirection.Ascending:
                    {
                        ApplySort(Items.OrderBy(keySelector));
                        break;
                    }

                case ListSortDirection.Descending:
                    {
                        ApplySort(Items.OrderByDescending(keySelector));
                        break;
                    }
            }
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer)
        {
            ApplySort(Items.OrderBy(keySelector, comparer));
        }
    }
}
