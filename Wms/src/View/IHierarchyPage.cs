/*
 * Contract for a page that exposes a settable HierarchyNavigation.
 */
using Xamarin.Forms;

namespace Wms.View
{
    public interface IHierarchyPage
    {
        HierarchyNavigation HierarchyNavigation { get; set; }
    }
}
