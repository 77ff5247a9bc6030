/*
 * Carries autocomplete candidates, each with code, name and barcode, plus a request result that
 * lists all candidates and singles out one value.
 */
using System.Collections.Generic;

namespace Wms.Model
{
    public class AutoCompleteValue
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
    }

    public class AutoCompleteRequestResult : Common.Core.Model.RequestResult
    {
        public List<AutoCompleteValue> Values { get; set; }

        public AutoCompleteValue MostSuitableValue { get; set; }
    }
}
