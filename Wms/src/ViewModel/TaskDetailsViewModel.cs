/*
 * Holds the attachment view models shown for a task; the collection is created empty and the
 * get-only property cannot be replaced afterwards.
 */
using Common.Core.Tools;
using Common.Core.ViewModel;

namespace Wms.ViewModel
{
    public class TaskDetailsViewModel: BaseViewModel
    {
        public ObservableCollectionFast<AttachmentViewModel> Originals { get; }

        public TaskDetailsViewModel()
        {
            this.Originals = new ObservableCollectionFast<AttachmentViewModel>();
        }
    }
}
