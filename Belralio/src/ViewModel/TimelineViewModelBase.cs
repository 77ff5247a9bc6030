using System;
using System.Linq;
using Belralio.Model;

namespace Belralio.ViewModel
{
    /// <summary>
    /// Feed keyed by the element's time. The first key is the newest time held and the last key
    /// the oldest; an empty list gives the default time, which the server reads as "from the
    /// newest".
    /// </summary>
    public abstract class TimelineViewModelBase<TElement> : FeedViewModelBase<DateTime, TElement>
        where TElement : class, ITimeEntity
    {
        protected override DateTime GetFirstKeyValue()
        {
            return Elements.Count == 0 ? default(DateTime) : Elements.Max(GetKeyValue);
        }

        protected override DateTime GetLastKeyValue()
        {
            return Elements.Count == 0 ? default(DateTime) : Elements.Min(GetKeyValue);
        }

        protected override DateTime GetKeyValue(TElement element)
        {
            return element.Time;
        }
    }
}
