/*
 * Declares a page typed by MenuViewModel, adding no behavior beyond BaseContentPage.
 */
using Common.Core.ViewModel;

namespace Wms.View
{
    public class WhiteMenuPageXaml : BaseContentPage<ViewModel.MenuViewModel>
    {
        /// <summary>
        /// Empty body, so only the base class's parameterless constructor runs.
        /// </summary>
        public WhiteMenuPageXaml()
        {}
    }
}
