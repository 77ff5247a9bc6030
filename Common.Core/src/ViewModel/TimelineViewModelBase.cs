using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Common.Core.Tools;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
    /// <summary>
    /// A list kept newest-first by each element's time stamp and paged by time: LoadNext fetches what is newer
    /// than a stamp, LoadPrevious what is older. The stamp is the element's Time property (the apps' ITimeEntity,
    /// which lives outside Common.Core).
    /// </summary>
    public abstract class TimelineViewModelBase<T> : BaseViewModel where T : class
    {
        static readonly PropertyInfo _time = typeof(T).GetRuntimeProperty("Time");

        public ObservableCollectionFast<T> Elements { get; } = new ObservableCollectionFast<T>();

        public bool HasMoreData { get; set; } = true;

        Command _refreshElementsCommand;

        /// <summary>
        /// An empty list is filled from the newest page; otherwise what is newer than the first element is put on top.
        /// </summary>
        public Command RefreshElementsCommand => _refreshElementsCommand ?? (_refreshElementsCommand = new Command(async () =>
        {
            if (IsRefreshing)
                return;
            using (new Refreshing(this))
            {
                if (Elements.Count == 0)
                    ResetElements(await LoadPrevious(GetFirstKeyValue()));
                else
                    Elements.AddRangeTop(order(await LoadNext(GetFirstKeyValue())), false);
            }
        }));

        Command _loadPreviousElementsCommand;

        /// <summary>
        /// Appends the page older than the last element.
        /// </summary>
        public Command LoadPreviousElementsCommand => _loadPreviousElementsCommand ?? (_loadPreviousElementsCommand = new Command(async () =>
        {
            if (IsBusy || !HasMoreData)
                return;
            using (new Busy(this))
            {
                Elements.AddRangeBottom(order(await LoadPrevious(GetLastKeyValue())));
            }
        }));

        protected abstract Task<IEnumerable<T>> LoadNext(DateTime value);

        protected abstract Task<IEnumerable<T>> LoadPrevious(DateTime value);

        /// <summary>
        /// The newest stamp; DateTime.MinValue when the list is empty, which asks for the newest page.
        /// </summary>
        protected DateTime GetFirstKeyValue() => Elements.Count == 0 ? DateTime.MinValue : Elements.Max(getKeyValue);

        protected DateTime GetLastKeyValue() => Elements.Count == 0 ? DateTime.MinValue : Elements.Min(getKeyValue);

        protected void ResetElements(IEnumerable<T> elements)
        {
            Elements.Reset(order(elements));
        }

        static DateTime getKeyValue(T element) => (DateTime)_time.GetValue(element);

        static List<T> order(IEnumerable<T> elements) => (elements ?? Enumerable.Empty<T>()).OrderByDescending(getKeyValue).ToList();
    }
}
