/*
 * Description of one item type: fields, filter fields, access flags, methods, QR options, source
 * and attachment aliases, parent type, sort order, cellar rules, grid size and description format.
 * Only CellarRuleList has an explicit JSON key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Wms.Helpers;

namespace Wms.Model
{
    public class ProcessItemProperties
    {
        public string Name { get; set; }

        public List<ContentField> Fields { get; set; }

        public List<FilterField> FilterFields { get; set; }

        /// <summary>
        /// Not created here, unlike in ProcessProperties, so it is null until set.
        /// </summary>
        public AccessParams AccessParams { set; get; }

        public List<Method> Methods { get; set; }

        public bool CanScanQr { get; set; }

        public bool InputQr { get; set; }

        public string SourceCode { get; set; }

        public string AttachmentsAlias { get; set; }

        public string ParentItemType { get; set; }

        public int SortOrder { get; set; }

        [JsonProperty("CELLARRULELIST")]
        public List<CellarRule> CellarRuleList { get; set; }

        public int MaxColumnIndex { get; set; }

        public int MaxRowIndex { get; set; }

        public int DescriptionFormat { get; set; }

        public DescriptionFormat DescriptionFormatType
        {
            // Casts the stored integer without checking, so an undefined number yields an unnamed
            // DescriptionFormat value.
            get { return (DescriptionFormat) DescriptionFormat; }
        }
    }
}
