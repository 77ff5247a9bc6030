using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core.Model;

namespace Common.Core
{
    public static class AttachmentRepository
    {
        /// <summary>
        /// The files attached to the record keyValue of the table tableName.
        /// </summary>
        public static Task<List<Attachment>> GetList(string tableName, string keyValue) =>
            WebServiceHelper.Execute<List<Attachment>>("ATTACHMENTS.GETLIST", new { tableName, keyValue });
    }
}
