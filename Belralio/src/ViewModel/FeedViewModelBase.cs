/*
 * Holds a feed of elements and loads it in pages through abstract loaders that subclasses supply,
 * sorting each batch by descending key. A refresh replaces the whole list with a first page when
 * the list is empty or the subclass asks for clearing; otherwise it prepends newer elements.
 * Loading previous appends older elements at the bottom. The public load methods return at once
 * while IsBusy is set, and they run their work inside a Busy scope. Each collection assigned to
 * Elements drives State through its change event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.ViewModel;
using Belralio.Model;
using Xamarin.Forms;
using Belralio.Repository;
using Common.Core.Tools;

namespace Belralio.ViewModel
{
    public abstract class FeedViewModelBase<TKey, TElement> : BaseViewModel
        where TElement : class
    {
        /// <summary>
        /// Only the Elements change handler sets this: Normal while the collection has items,
        /// NoData once it is empty.
        /// </summary>
        private HubsState _state;
        public HubsState State
        {
            get { return _state; }
            set { SetPropertyChanged(ref _state, value); }
        }

        #region Elements

        #region Auto Sync


        public virtual int SyncInterval { get { return 5; } }
        /// <summary>
        /// The constructor and ReReadFeed set this to true, and subclass LoadPrevious overrides
        /// lower it. Only LoadPreviousElementsCommand checks it; the public LoadPrevious method
        /// does not.
        /// </summary>
        public bool HasMoreData { get; set; }
        /// <summary>
        /// LastRefresh starts at DateTime.MinValue, so the first refresh is allowed. With the
        /// default interval of 5, a LastRefresh of 10:00:00 gives false at 10:00:05 (difference not
        /// above 5) and true at 10:00:06.
        /// </summary>
        public bool CanRefresh { get { return (DateTime.Now - LastRefresh).TotalSeconds > SyncInterval; } }
        public DateTime LastRefresh { get; set; }

        #endregion

        #region Elements Collection


        private ObservableCollectionFast<TElement> _elements;

        public ObservableCollectionFast<TElement> Elements
        {
            get { return _elements; }
            // A new collection has no handler until it first changes, so State keeps its previous
            // value until an add, remove or clear happens.
            set
            {
                SetPropertyChanged(ref _elements, value);
                value.CollectionChanged += (sender, args) =>
                {
                    State = value.Any() ? HubsState.Normal : HubsState.NoData;
                };
            }
        }

        /// <summary>
        /// Subclasses return true to make every refresh reload a first page instead of fetching
        /// only newer elements.
        /// </summary>
        protected virtual bool ClearBeforeRefresh { get { return false; } }

        #endregion

        #endregion

        protected FeedViewModelBase()
        {
            HasMoreData = true;
            Elements = new ObservableCollectionFast<TElement>();
        }

        #region Commands

        private Command _refreshElementsCommand;

        public Command RefreshElementsCommand
        {
            get
            {
                // The command is created lazily and cached. It can run only when not busy, not
                // already refreshing and past the sync interval. It uses a Refreshing scope rather
                // than Busy, so it skips the IsBusy guard in the public loaders.
                return _refreshElementsCommand ?? (_refreshElementsCommand = new Command(async () =>
                {
                    using (new Refreshing(this))
                    {
                        await refreshElements();
                    }
                }, () => IsNotBusy && !IsRefreshing && CanRefresh));
            }
        }

        private Command _loadPreviousElementsCommand;

        public Command LoadPreviousElementsCommand
        {
            get
            {
                return _loadPreviousElementsCommand ??
                       (_loadPreviousElementsCommand = new Command(async () =>
                       {
                           if (!HasMoreData)
                           {
                               return;
                           }
                           await LoadPrevious();
                       }, () => IsNotBusy));
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Does the same work as the refresh command, but inside a Busy scope and without the
        /// CanRefresh interval check.
        /// </summary>
        public virtual async Task RefreshElements()
        {
            using (new Busy(this))
            {
                await refreshElements();
            }
        }

        private async Task refreshElements()
        {
            // An empty list is filled by loading older elements from the first key. A non-empty
            // list only gains elements newer than its first (top) element. LastRefresh is stamped
            // even when nothing new arrived.
            if (Elements.Count == 0 || ClearBeforeRefresh)
                ResetElements(await LoadPrevious(GetFirstKeyValue()));
            else
                AppendElementsToTop(await LoadNext(GetFirstKeyValue()));
            LastRefresh = DateTime.Now;
        }

        public async Task ReReadFeed()
        {
            if (IsBusy) return;
            // HasMoreData is reset and the list is cleared before loading, so the key is taken
            // with no elements present and the first page replaces everything.
            HasMoreData = true;
            Elements.Clear();
            using (new Busy(this))
            {
                ResetElements(await LoadPrevious(GetFirstKeyValue()));
            }
        }

        /// <summary>
        /// Uses the last (bottom) key as the boundary for older elements and appends them below the
        /// existing ones.
        /// </summary>
        public async Task LoadPrevious()
        {
            if (IsBusy) return;
            using (new Busy(this))
            {
                AppendElementsToBottom(await LoadPrevious(GetLastKeyValue()));
            }
        }

        public async Task LoadNext()
        {
            if (IsBusy) return;
            using (new Busy(this))
            {
                AppendElementsToTop(await LoadNext(GetFirstKeyValue()));
            }
        }

        protected abstract Task<IEnumerable<TElement>> LoadNext(TKey value);

        protected abstract Task<IEnumerable<TElement>> LoadPrevious(TKey value);

        /// <summary>
        /// Null or empty batches are ignored. BeginInvokeOnMainThread only queues the insert, so
        /// the collection changes after this method returns, which can be after the Busy scope has
        /// ended.
        /// </summary>
        protected virtual void AppendElementsToTop(IEnumerable<TElement> elements)
        {
            if (elements == null) return;
            var elementsList = OrderElements(elements);
            if (!elementsList.Any()) return;
            Device.BeginInvokeOnMainThread(() =>
            {
            Elements.AddRangeTop(elementsList, false);
        });
        }

        protected virtual void AppendElementsToBottom(IEnumerable<TElement> elements)
        {
            if (elements == null) return;
            var elementsList = OrderElements(elements);
            if (!elementsList.Any()) return;
            Device.BeginInvokeOnMainThread(() =>
            {
            Elements.AddRangeBottom(elementsList, false);
        });
        }

        /// <summary>
        /// For example, keys 10:05, 10:01 and 10:03 become 10:05, 10:03, 10:01. The result is a
        /// materialized list, so the callers' Any check and the later insert do not re-run the
        /// sort.
        /// </summary>
        protected virtual List<TElement> OrderElements(IEnumerable<TElement> elements)
        {
            return elements.OrderByDescending(GetKeyValue).ToList();
        }

        /// <summary>
        /// A null or empty batch clears the list. Unlike the append methods, this changes the
        /// collection on the calling thread rather than queuing the change.
        /// </summary>
        protected void ResetElements(IEnumerable<TElement> elements)
        {
            if (elements == null)
            {
                Elements.Clear();
                return;
            }
            var elementsList = new List<TElement>(OrderElements(elements));
            if (!elementsList.Any())
            {
                Elements.Clear();
                return;
            }
            Elements.Reset(elementsList);
        }

        #endregion

        /// <summary>
        /// The first key is the boundary for newer loads and for reloads; the last key is the
        /// boundary for older loads.
        /// </summary>
        protected abstract TKey GetFirstKeyValue();

        protected abstract TKey GetLastKeyValue();

        /// <summary>
        /// This key orders every batch in OrderElements.
        /// </summary>
        protected abstract TKey GetKeyValue(TElement element);

        #region Nested type: HubsState

        public enum HubsState
        {
            Normal,
            NoData
        }

        #endregion
    }
}
