using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Common.Core.Tools
{
    /// <summary>
    /// An ObservableCollection whose range operations change the items first and then raise one
    /// collection notification, instead of one notification per item.
    /// </summary>
    public class ObservableCollectionFast<T> : ObservableCollection<T>
    {
        public ObservableCollectionFast()
        {
        }

        public ObservableCollectionFast(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>
        /// Appends the items and raises a single Reset.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            AddRangeBottom(items, true);
        }

        /// <summary>
        /// Inserts the items at the start, keeping their order. With reset true one Reset is
        /// raised, otherwise one Add carrying all the new items at index 0.
        /// </summary>
        public void AddRangeTop(IEnumerable<T> items, bool reset)
        {
            insertRange(0, items, reset);
        }

        /// <summary>
        /// Appends the items, keeping their order. With reset true one Reset is raised, otherwise
        /// one Add carrying all the new items.
        /// </summary>
        public void AddRangeBottom(IEnumerable<T> items, bool reset = false)
        {
            insertRange(Count, items, reset);
        }

        /// <summary>
        /// Replaces the whole content with the items and raises a single Reset.
        /// </summary>
        public void Reset(IEnumerable<T> items)
        {
            // Copied first: the items may be a lazy query over this collection.
            var list = items.ToList();
            CheckReentrancy();
            Items.Clear();
            foreach (var item in list)
            {
                Items.Add(item);
            }
            raiseReset();
        }

        /// <summary>
        /// Replaces the whole content with the items of an untyped list; every item must be a T.
        /// </summary>
        public void Reset(IEnumerable items)
        {
            Reset(items.Cast<T>());
        }

        /// <summary>
        /// Removes each of the items that is present and raises a single Reset.
        /// </summary>
        public void Remove(IEnumerable<T> items)
        {
            var list = items.ToList();
            CheckReentrancy();
            foreach (var item in list)
            {
                Items.Remove(item);
            }
            raiseReset();
        }

        private void insertRange(int index, IEnumerable<T> items, bool reset)
        {
            var list = items.ToList();
            if (list.Count == 0)
            {
                return;
            }
            CheckReentrancy();
            for (int i = 0; i < list.Count; i++)
            {
                Items.Insert(index + i, list[i]);
            }
            if (reset)
            {
                raiseReset();
                return;
            }
            raiseCountChanged();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list, index));
        }

        private void raiseReset()
        {
            raiseCountChanged();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void raiseCountChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }
    }
}
