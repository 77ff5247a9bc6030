/*
 * Parameters for retrieving items: type codes, document, item and parent ids, a search query and
 * time with a direction, extra FilterParams filters keyed by string, and additional keys.
 */
using System;
using System.Collections.Generic;

namespace Wms.Model
{
    public class ProcessItemRetrieveParams
    {
        public string ProcessPositionTypeCode { get; set; }

        public string ProcessTypeCode { get; set; }

        public string DocumentId { get; set; }

        public string ItemId { get; set; }

        public string SearchQuery { get; set; }

        public DateTime SearchDateTime { get; set; }

        public int Direction { get; set; }

        public string ParentItemId { get; set; }

        public Dictionary<string, FilterParams> AdditionalFilter { get; set; }

        public Dictionary<string, object> AdditionalKeys { get; set; }
    }
}
