/*
 * Loads attachments of a record, identified by key value and table name: the list through
 * AttachmentRepository, and a single file through the GETATTACHMENT web service call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Model;

namespace Wms.Repository
{
    public static class OriginalRepository
    {
        public static Task<List<Attachment>> LoadOriginals(string keyValue, string tableName)
        {
            return AttachmentRepository.GetList(tableName, keyValue);
        }

        public static Task<AttachmentTempFile> LoadOriginal(string keyValue, int ndor, string tableName)
        {
            // The anonymous object's property names come from the variable names, and thumbnail is
            // sent as false.
            return WebServiceHelper.Execute<AttachmentTempFile>("GETATTACHMENT", new { tableName, keyValue, ndor, thumbnail = false });
        }
    }
}
