/*
 * Sends autocomplete lookups for a field value to the web service. Each method wraps a different
 * context (a process, an item, or only process and item types) and uses its own operation name.
 * All three return an empty AutoCompleteRequestResult without calling the service when the field
 * code is blank or the value is null.
 */
using System.Threading.Tasks;
using Wms.Model;

namespace Wms.Repository
{
    public static class ContextHelpRepository
    {
        public static async Task<AutoCompleteRequestResult> CallProcessMethod(Process process, string fieldCode, string value)
        {
            // An empty string is not null, so it still produces a request; only a missing value or
            // a blank field code skips the call.
            if (string.IsNullOrWhiteSpace(fieldCode) || value == null)
            {
                return new AutoCompleteRequestResult();
            }

            // The property names of this anonymous object are what Execute receives as the request
            // parameters.
            var parameters = new
            {
                Process = process,
                FieldCode = fieldCode,
                FieldValue = value  
            };
            return await Common.Core.WebServiceHelper.Execute<AutoCompleteRequestResult>("WMS.CALLPROCESSAUTOCOMPLETE", parameters);
        }

        public static async Task<AutoCompleteRequestResult> CallItemMethod(Item item, string fieldCode, string value)
        {
            if (string.IsNullOrWhiteSpace(fieldCode) || value == null)
            {
                return new AutoCompleteRequestResult();
            }

            var parameters = new
            {
                Item = item,
                FieldCode = fieldCode,
                FieldValue = value
            };
            return await Common.Core.WebServiceHelper.Execute<AutoCompleteRequestResult>("WMS.CALLITEMAUTOCOMPLETE", parameters);
        }

        public static async Task<AutoCompleteRequestResult> CallFilterMethod(string fieldCode, string value, string processType, string itemType)
        {
            if (string.IsNullOrWhiteSpace(fieldCode) || value == null)
            {
                return new AutoCompleteRequestResult();
            }
            // The Process carries only its type, and Item is built only when itemType is given;
            // otherwise it is sent as null.
            var parameters = new
            {
                Process = new Process {Type = processType},
                Item = itemType != null ? new Item { ProcessType = processType, Type = itemType } : null,
                FieldCode = fieldCode,
                FieldValue = value
            };

            return await Common.Core.WebServiceHelper.Execute<AutoCompleteRequestResult>("WMS.CALLFILTERAUTOCOMPLETE", parameters);
        }
    }
}
