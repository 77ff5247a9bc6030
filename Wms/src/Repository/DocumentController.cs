/*
 * Uploads records kept offline once the network is reachable. SyncProcess sends each pending
 * document through DocumentScanQr and flags it as synced in the local store. SyncItems sends each
 * pending item through DocumentPositionsScanQr and deletes its local copy on success. Both gather
 * failures into one message listing the QR codes and show it as an alert, or show a success text
 * if nothing failed.
 */
using System.Text;
using System.Threading.Tasks;
using Wms.Model;
using Acr.UserDialogs;
using Wms.Resources;
using Common.Core;

namespace Wms.Repository
{
    public class DocumentController
    {
        private static DocumentController _instance;

        public static DocumentController Instance
        {
            get
            {
                // Created on first access and reused after that.
                return _instance ?? (_instance = new DocumentController());  
            }
        }

        /// <summary>
        /// Returns void rather than Task, so callers cannot await it, unlike SyncItems.
        /// </summary>
        public async void SyncProcess(string type)
        {
            // Without a network only a toast is shown, and nothing is read from the local store.
            if (!ApplicationBase.IsNetworkReachable)
            {
                UserDialogs.Instance.Toast(WmsResources.NeedConnection);
                return;
            }

            var documentsLocalDatabaseRepository = DocumentLocalDatabaseRepository.Instance;
            var localDocuments = documentsLocalDatabaseRepository.RetrieveDocumentsForSync(type);

            var message = new StringBuilder();
            foreach (var localDocument in localDocuments)
            {
                var result = await DocumentRepository.DocumentScanQr(localDocument, localDocument.QrCode);
                if (result.Success)
                {
                    // Setting IsSync and saving it makes RetrieveDocumentsForSync skip this
                    // document next time, while failed documents stay pending.
                    localDocument.IsSync = true;
                    documentsLocalDatabaseRepository.UpdateWithoutMessages(localDocument);
                }
                else
                {
                    // The error header is added only before the first failure, so an empty builder
                    // after the loop means every upload succeeded. For example, two failures give
                    // the header plus two QR lines.
                    if (message.Length == 0)
                    {
                        message.AppendLine(WmsResources.ErrorDataSynchronization);
                    }
                    message.AppendLine(string.Format("QR: {0}", localDocument.QrCode));
                }
            }
            if (message.Length == 0)
            {
                message.Append(WmsResources.SynchronizationSuccessfully);
            }
            UserDialogs.Instance.Alert(message.ToString());
        }

        public async Task SyncItems(string documentId, string itemType)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                UserDialogs.Instance.Toast(WmsResources.NeedConnection);
                return;
            }

            var itemLocalDatabaseRepository = ItemLocalDatabaseRepository.Instance;
            var localItems = itemLocalDatabaseRepository.RetrieveItemsForSync(documentId, itemType);

            var message = new StringBuilder();
            foreach (var localItem in localItems)
            {

                var process = new Process{ Type = localItem.ProcessType, Id = documentId };
                Item parentItem;
                // An item with a parent is sent under that parent. A top-level item is sent as an
                // Item with Id "0" that carries its own type, QR code and content.
                if (!string.IsNullOrWhiteSpace(localItem.ParentItemId))
                {
                    parentItem = new Item { Id = localItem.ParentItemId, Type = localItem.ParentItemType, DocumentId = documentId };
                }
                else
                {
                    parentItem = new Item { Id = "0", Type = localItem.Type, DocumentId = documentId, QrCode = localItem.QrCode, Content = localItem.Content};
                }

                var result = await DocumentRepository.DocumentPositionsScanQr(process, parentItem, localItem.Type, localItem.QrCode, null, process.Type);
                if (result.Success)
                {
                    // Unlike documents, a synced item is removed from the local store rather than
                    // flagged.
                    itemLocalDatabaseRepository.DeleteItem(localItem);
                }
                else
                {
                    if (message.Length == 0)
                    {
                        message.AppendLine(WmsResources.ErrorDataSynchronization);
                    }
                    message.AppendLine(string.Format("QR: {0}", localItem.QrCode));
                    // Item failures also carry the service's error message under each QR line.
                    message.AppendLine(result.ErrorMessage);
                }
            }
            if (message.Length == 0)
            {
                message.Append(WmsResources.SynchronizationSuccessfully);
            }
            UserDialogs.Instance.Alert(message.ToString());
        }

    }
}
