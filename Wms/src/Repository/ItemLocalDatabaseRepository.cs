/*
 * Stores scanned items in a local SQLite table, one row per document, type and QR code, with the
 * whole Item kept as JSON. The repository is reached only through its lazily created Instance; it
 * filters rows from the base class's Retrieve in memory and turns each LocalDatabaseItem back into
 * an Item by deserializing its JSON column. SaveItem, UpdateItem and DeleteItem report outcomes
 * through toasts, while UpdateWithoutMessages stays silent.
 */
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Common.Core.Interfaces;
using Common.Core.Tools;
using Newtonsoft.Json;
using SQLite;
using Wms.Model;
using Wms.Resources;

namespace Wms.Repository
{
    public class ItemLocalDatabaseRepository : LocalDatabaseRepositoryBase<LocalDatabaseItem, string>
    {
        /// <summary>
        /// Shared single instance, created on the first read of Instance and reused afterwards.
        /// </summary>
        private static ItemLocalDatabaseRepository _instance;

        /// <summary>
        /// Private, so Instance is the only way to get a repository.
        /// </summary>
        private ItemLocalDatabaseRepository() { }

        public static ItemLocalDatabaseRepository Instance
        {
            get { return _instance ?? (_instance = new ItemLocalDatabaseRepository()); }
        }

        /// <summary>
        /// Filtering runs in memory over every stored row, and each returned Item is freshly
        /// deserialized, so editing it changes nothing stored until it is passed to an update
        /// method.
        /// </summary>
        public List<Item> RetrieveItems(string documentId, string typeItem)
        {
            return ToItemList(
                Retrieve().Where(item => item.DocumentId == documentId && item.Item.Type == typeItem));
        }


        /// <summary>
        /// Like RetrieveItems but keeps only rows whose IsSync column is false; that column is
        /// copied from Item.IsSync whenever a row is written, so it reflects the last write.
        /// </summary>
        public List<Item> RetrieveItemsForSync(string documentId, string typeItem)
        {
            return
                ToItemList(
                    Retrieve()
                        .Where(item => !item.IsSync && item.DocumentId == documentId && item.Item.Type == typeItem));
        }

        /// <summary>
        /// A second scan of the same QR code in the same document and type gets a toast and false
        /// before any insert; these three fields also form the row key, e.g. DocumentId D1, Type T
        /// and QrCode Q give D1-T-Q. Returns true only when the insert reports at least one row.
        /// </summary>
        public bool SaveItem(Item item)
        {
            if (Retrieve().Where(processPosition => processPosition.QrCode == item.QrCode
                                                    && processPosition.DocumentId == item.DocumentId
                                                    && processPosition.Item.Type == item.Type).ToList().Count != 0)
            {
                UserDialogs.Instance.Toast(WmsResources.BarcodeWasScannedEarlier);
                return false;
            }

            bool result = InsertRecord(ToLocalDatabaseItem(item)) > 0;

            if (!result)
            {
                UserDialogs.Instance.Toast(WmsResources.ErrorSavingDocument);
            }

            return result;
        }

        /// <summary>
        /// Returns true with a success toast when at least one row changed; otherwise shows an
        /// error toast and returns false.
        /// </summary>
        public bool UpdateItem(Item item)
        {
            if (UpdateRecord(ToLocalDatabaseItem(item)) > 0)
            {
                UserDialogs.Instance.Toast(WmsResources.DocumentSuccessfullySaved);
                return true;
            }

            UserDialogs.Instance.Toast(WmsResources.ErrorSaving);

            return false;
        }

        /// <summary>
        /// Writes the row as UpdateItem does, but shows no toast and discards the result.
        /// </summary>
        public void UpdateWithoutMessages(Item item)
        {
            Update(ToLocalDatabaseItem(item));
        }

        /// <summary>
        /// The key joins DocumentId, Type and QrCode with hyphens, DateAdd takes TimeStamp, IsSync
        /// is copied, and assigning Item stores its JSON; each item needs a non-null Content
        /// because the Item setter subscribes to it.
        /// </summary>
        private IEnumerable<LocalDatabaseItem> ToLocalDatabaseItems(List<Item> items)
        {
            return items.Select(processPosition => new LocalDatabaseItem
            {
                DocumentId = processPosition.DocumentId,
                QrCode = processPosition.QrCode,
                DateAdd = processPosition.TimeStamp,
                IsSync = processPosition.IsSync,
                Item = processPosition,
                LocalDatabaseKey =
                    $"{processPosition.DocumentId}-{processPosition.Type}-{processPosition.QrCode}",
            });
        }

        /// <summary>
        /// Single-item form of ToLocalDatabaseItems, so inserts and updates build the key the same
        /// way.
        /// </summary>
        private LocalDatabaseItem ToLocalDatabaseItem(Item item)
        {
            return ToLocalDatabaseItems(new List<Item> {item}).First();
        }

        /// <summary>
        /// Builds the key in the same format as ToLocalDatabaseItems; if only one of the two
        /// formats changes, deletes stop matching saved rows. A toast appears only when no row was
        /// deleted.
        /// </summary>
        public bool DeleteItem(Item item)
        {
            string key = $"{item.DocumentId}-{item.Type}-{item.QrCode}";

            bool result = DeleteRecordByKey(key) > 0;

            if (!result)
            {
                UserDialogs.Instance.Toast(WmsResources.FailedDeleteDocument);
            }

            return result;
        }

        /// <summary>
        /// Reads each row's Item property, which deserializes SerializedItem anew.
        /// </summary>
        private static List<Item> ToItemList(IEnumerable<LocalDatabaseItem> result)
        {
            return result.Select(item => item.Item).ToList();
        }

        /// <summary>
        /// Exposes the base class's table drop through the singleton.
        /// </summary>
        public void DropTable()
        {
            base.DropTable();
        }
    }

    /// <summary>
    /// Row stored in the LocalDatabaseItem table; SQLite persists only the column properties, while
    /// Process, Item and ParentItem are ignored and live as JSON strings.
    /// </summary>
    [Table("LocalDatabaseItem")]
    public class LocalDatabaseItem
    {
        [Column("LocalDatabaseKey"), PrimaryKey]
        public string LocalDatabaseKey { get; set; }

        [Column("DocumentId")]
        public string DocumentId { get; set; }

        [Column("QrCode")]
        public string QrCode { get; set; }

        [Column("DateAdd")]
        public System.DateTime DateAdd { get; set; }

        [Column("IsSync")]
        public bool IsSync { get; set; }

        [Column("SerializedProcess")]
        public string SerializedProcess { get; private set; }

        [Column("SerializedItem")]
        public string SerializedItem { get; set; }

        [Column("SerializedParentItem")]
        public string SerializedParentItem { get; private set; }

        [Ignore]
        public Process Process
        {
            // Each read deserializes SerializedProcess, so every call returns a new object.
            get { return JsonConvert.DeserializeObject<Process>(SerializedProcess); }
            set
            {
                serialize(value);

                value.Content.ElementChanged += (sender, args) =>
                {
                    serialize(Process);
                };
            }
        }

        [Ignore]
        public Item Item
        {
            // Each read deserializes SerializedItem, so every call returns a new object.
            get { return JsonConvert.DeserializeObject<Item>(SerializedItem); }
            set
            {
                serialize(value);

                value.Content.ElementChanged += (sender, args) =>
                {
                    serialize(Item);
                };
            }
        }

        [Ignore]
        public Item ParentItem
        {
            get { return JsonConvert.DeserializeObject<Item>(SerializedParentItem); }
            set
            {
                // Written directly, because serialize would put Item values into SerializedItem.
                SerializedParentItem = JsonConvert.SerializeObject(value);

                // The handler serializes the captured value, so later changes to that object's
                // Content are written into SerializedParentItem.
                value.Content.ElementChanged += (sender, args) =>
                {
                    SerializedParentItem = JsonConvert.SerializeObject(value);
                };
            }
        }

        /// <summary>
        /// Writes JSON into the column matching the runtime type; Process and Item are separate
        /// classes, so at most one branch runs, and any other object writes nothing.
        /// </summary>
        private void serialize(object position)
        {
            if (position is Process)
            {
                SerializedProcess = JsonConvert.SerializeObject(position);
            }

            if (position is Item)
            {
                SerializedItem = JsonConvert.SerializeObject(position);
            }
        }
    }
}
