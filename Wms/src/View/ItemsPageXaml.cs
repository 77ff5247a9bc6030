/*
 * A Xamarin.Forms page typed to ProcessPositionsTypeViewModel whose behavior comes entirely from
 * BaseContentPage, since it adds no members.
 */
using Xamarin.Forms;
using Common.Core;
using Wms.ViewModel;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Wms.Model;
using Common.Core.ViewModel;

namespace Wms.View
{
    public class ItemsPageXaml : BaseContentPage<ProcessPositionsTypeViewModel>
    {
        public ItemsPageXaml(ProcessPositionsTypeViewModel processViewModel) : base(processViewModel)
        {

        }

        /// <summary>
        /// Only derived pages can call this; it supplies no view model to the base.
        /// </summary>
        protected ItemsPageXaml()
        {
        }
    }
}
