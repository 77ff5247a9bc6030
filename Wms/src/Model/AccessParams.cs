/*
 * Bundle of boolean flags, all false by default, held by ProcessProperties and
 * ProcessItemProperties to gate adding, editing, deleting, attachments and multi-choice.
 */
namespace Wms.Model
{
    public class AccessParams
    {
        public bool CanAdd { get; set; }

        public bool CanEdit { get; set; }

        public bool CanDelete { get; set; }

        public bool CanAddAttachment { get; set; }

        public bool CanViewAttachment { get; set; }

        public bool HasMultiChoice { get; set; }

        public bool DefaultMultiChoiceEnableState { get; set; }

        public bool CheckValid { get; set; }
    }
}
