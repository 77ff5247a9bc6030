using System.Collections.Generic;
using System.Linq;
using Belralio.Model;

namespace Belralio.ViewModel
{
    /// <summary>
    /// Timeline shown oldest first, as a chat is. Pages are kept in ascending time; subclasses
    /// decide at which end of the list a page lands.
    /// </summary>
    public abstract class ReversedTimelineViewModelBase<TElement> : TimelineViewModelBase<TElement>
        where TElement : class, ITimeEntity
    {
        protected override List<TElement> OrderElements(IEnumerable<TElement> elements)
        {
            return elements.OrderBy(GetKeyValue).ToList();
        }
    }
}
