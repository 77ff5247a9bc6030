/*
 * Declares a content page typed on ProcessViewModel that hands the supplied view model to its base
 * constructor.
 */
using Wms.ViewModel;
using Xamarin.Forms;

namespace Wms.View
{
    public class ProcessEditPageXaml : Common.Core.ViewModel.BaseContentPage<ProcessViewModel>
    {
        public ProcessEditPageXaml(ProcessViewModel processViewModel) : base(processViewModel)
        {
        }
    }
}
