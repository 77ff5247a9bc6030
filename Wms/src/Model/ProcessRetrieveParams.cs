/*
 * Parameters for retrieving processes: document id, type code, text query, QR, reserved flag,
 * search time with direction, and extra FilterParams filters.
 */
using System;
using System.Collections.Generic;

namespace Wms.Model
{
    public class ProcessRetrieveParams
    {
        public string DocumentId { get; set; }

        public string ProcessTypeCode { get; set; }

        public string Query { get; set; }

        public string Qr { get; set; }

        public bool Reserved { get; set; }

        public DateTime SearchDateTime { get; set; }

        public int Direction { get; set; }

        public Dictionary<string, FilterParams> AdditionalFilter { get; set; }
    }
}
