using System.Collections.Generic;
using System.Threading.Tasks;
using Wms.Model;

namespace Wms.Helpers
{
    /// <summary>
    /// Data the screens share, fetched from the server.
    /// </summary>
    public static class SharedDataStorage
    {
        /// <summary>
        /// The document types the menu offers (server method WMS.GETPROCESSTYPES); null when the call fails.
        /// </summary>
        public static async Task<List<ProcessType>> GetMenuItems() => (await DocumentRepository.GetProcessTypes())?.Types;
    }
}
