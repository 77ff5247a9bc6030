/*
 * Contract to sync processes by type, and a document's items by item type.
 */
namespace Wms.Repository
{
    public interface IDocumentController
    {
        void SyncProcess(string processType);
        void SyncItems(string documentId, string itemType);
    }
}
