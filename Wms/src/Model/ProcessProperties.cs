/*
 * Description of one process type: fields, filter fields, reservation and QR options, access
 * flags, methods, source and attachment aliases, sort order, grid size and description format.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Wms.Helpers;

namespace Wms.Model
{
    public class ProcessProperties
    {
        public ProcessProperties()
        {
            // AccessParams starts non-null with every flag false.
            AccessParams = new AccessParams();
        }

        public List<ContentField> Fields { get; set; }

        public List<FilterField> FilterFields { get; set; }

        public bool CanReserve { get; set; }

        public bool CanScanQr { get; set; }

        public bool InputQr { get; set; }

        public AccessParams AccessParams { set; get; }

        public List<Method> Methods { get; set; }

        public string SourceCode { get; set; }

        public string AttachmentsAlias { get; set; }

        public int SortOrder { get; set; }

        public int MaxColumnIndex { get; set; }

        public int MaxRowIndex { get; set; }

        public int DescriptionFormat { get; set; }

        public DescriptionFormat DescriptionFormatType
        {
            // Unchecked cast; an integer outside DescriptionFormat gives an unnamed value.
            get { return (DescriptionFormat)DescriptionFormat; }
        }
    }
}
