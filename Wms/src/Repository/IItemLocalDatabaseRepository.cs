/*
 * Local-database repository for Item records keyed by string. It adds per-document queries,
 * including a separate one for sync, and save and update for one item or a list.
 */
using System.Collections.Generic;
using Common.Core.Interfaces;
using Wms.Model;

namespace Wms.Repository
{
    public interface IItemLocalDatabaseRepository : ILocalDatabaseRepository<Item, string>
    {

        List<Item> RetrieveItems(string documentId);
        List<Item> RetrieveItemsForSync(string documentId);

        void SaveItem(Item item);

        void SaveAllItems(List<Item> item);

        void UpdateItem(Item item);

        void UpdateAllItems(List<Item> item);
    }
}
