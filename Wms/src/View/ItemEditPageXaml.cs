/*
 * Declares a page for ItemViewModel that hands its constructor's view model to the generic
 * BaseContentPage constructor.
 */
using Common.Core.ViewModel;
using Wms.ViewModel;

namespace Wms.View
{
    public class ItemEditPageXaml : BaseContentPage<ItemViewModel>
    {
        public ItemEditPageXaml(ItemViewModel itemViewModel) : base(itemViewModel)
        {
        }
    }
}
