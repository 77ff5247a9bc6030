using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Common.Core.Controls
{
    /// <summary>
    /// The suggestion list of the context-help controls. ReplaceAll swaps the whole content with a
    /// single Reset notification, so a list bound to it redraws once per search.
    /// </summary>
    internal class SuggestionCollection : ObservableCollection<object>
    {
        public void ReplaceAll(IEnumerable<object> items)
        {
            var newItems = items?.ToList() ?? new List<object>();
            Items.Clear();
            foreach (var item in newItems)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
