/*
 * Keeps a named group of list items that a tap can hide. Minimizing moves every visible item into
 * a private list, and expanding moves them back in the same order. While the group is minimized,
 * inserts are sent to that private list, so the visible collection stays empty. Each toggle raises
 * Count, Item[] and a Reset so that bound lists redraw, and then raises MinimizationChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Core.Tools
{
    /// <summary>
    /// A named group for a grouped list whose items can be hidden: while minimized the group is
    /// empty and keeps its items aside, including items added meanwhile.
    /// </summary>
    public class HideableNamedGroup<T> : ObservableCollection<T>
    {
        public class MinimizationChangedEventArgs : EventArgs
        {
            public MinimizationChangedEventArgs(bool isMinimized)
            {
                IsMinimized = isMinimized;
            }

            public bool IsMinimized { get; }
        }

        /// <summary>
        /// Holds the items while the group is minimized; it is emptied every time the group is
        /// expanded.
        /// </summary>
        private readonly List<T> _hiddenItems = new List<T>();
        private bool _isMinimized;

        public HideableNamedGroup(IEnumerable<T> items) : base(items)
        {
            GroupTapped = new Command(ChangeMinimized);
        }

        public string Name { get; set; }

        /// <summary>
        /// Toggles the group; bound to a tap on the group header.
        /// </summary>
        public ICommand GroupTapped { get; }

        public event EventHandler<MinimizationChangedEventArgs> MinimizationChanged;

        public bool IsMinimized
        {
            get { return _isMinimized; }
            set
            {
                if (_isMinimized == value)
                {
                    return;
                }
                // Throws when this is called from inside a CollectionChanged handler that is
                // blocked against reentrancy, so a toggle cannot run in the middle of a
                // notification.
                CheckReentrancy();
                _isMinimized = value;
                if (value)
                {
                    // Works on the inner list directly, so no per-item events fire; the single
                    // Reset below covers the whole move.
                    _hiddenItems.AddRange(Items);
                    Items.Clear();
                }
                else
                {
                    // Items.Add writes to the inner list and skips InsertItem. Items come back at
                    // the end, in the order they were hidden or added while minimized.
                    foreach (var item in _hiddenItems)
                    {
                        Items.Add(item);
                    }
                    _hiddenItems.Clear();
                }
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                MinimizationChanged?.Invoke(this, new MinimizationChangedEventArgs(value));
            }
        }

        public void ChangeMinimized()
        {
            IsMinimized = !IsMinimized;
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                // Add goes through InsertItem, so while the group is minimized each item lands in
                // the hidden list; otherwise each item raises its own Add event.
                Add(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            // The index is ignored here: a hidden item is always appended, whatever position was
            // requested.
            if (_isMinimized)
            {
                _hiddenItems.Add(item);
                return;
            }
            base.InsertItem(index, item);
        }
    }
}
