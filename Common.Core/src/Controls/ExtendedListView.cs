using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A ListView that also reports reaching its end: ScrolledToBottom is raised when the last
    /// item of ItemsSource (with grouping, the last item of the last group) appears.
    /// </summary>
    public class ExtendedListView : ListView
    {
        public ExtendedListView()
        {
            ItemAppearing += onItemAppearing;
        }

        public event Action ScrolledToBottom;

        private void onItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var handler = ScrolledToBottom;
            if (handler == null || e.Item == null)
            {
                return;
            }

            var last = lastItem(ItemsSource);
            if (IsGroupingEnabled)
            {
                last = lastItem(last as IEnumerable);
            }

            if (last != null && Equals(last, e.Item))
            {
                handler();
            }
        }

        private static object lastItem(IEnumerable items)
        {
            if (items == null)
            {
                return null;
            }

            if (items is IList list)
            {
                return list.Count > 0 ? list[list.Count - 1] : null;
            }

            return items.Cast<object>().LastOrDefault();
        }
    }
}
