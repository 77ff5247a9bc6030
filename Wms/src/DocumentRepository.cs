using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Model;

namespace Wms
{
    /// <summary>
    /// Document repository.
    /// </summary>
    public static class DocumentRepository
    {
        /// <summary>
        /// Gets the process types.
        /// </summary>
        /// <returns>The process types.</returns>
        public static Task<Model.ProcessTypesRequestResult> GetProcessTypes()
        {
            // The AppId sent here is the fixed "WMS" from App, so the server answers with the
            // document types for this application only.
            return WebServiceHelper.Execute<Model.ProcessTypesRequestResult>("WMS.GETPROCESSTYPES", new { AppId = ApplicationBase.Current.AppId }, null);
        }

        /// <summary>
        /// Gets the process positions types.
        /// </summary>
        /// <returns>The process positions types.</returns>
        /// <param name="processType">Process type.</param>
        public static Task<Model.ProcessPositionTypesRequestResult> GetProcessPositionsTypes(string processType)
        {
            // The request carries only the process type code; positions of every kind are
            // described for that type, not for one document.
            return WebServiceHelper.Execute<Model.ProcessPositionTypesRequestResult>("WMS.GETPROCESSPOSITIONTYPES", new { ProcessType = processType }, null);
        }

        /// <summary>
        /// Gets the documents list.
        /// </summary>
        /// <returns>The list of Document.</returns>
        public static Task<Model.ProcessCollectionRequestResult> GetDocumentsList(Model.ProcessRetrieveParams retrieveParams)
        {
            // The anonymous member is named params, and the @ prefix only lets C# use the keyword;
            // the server sees the name without it.
            return WebServiceHelper.Execute<Model.ProcessCollectionRequestResult>("WMS.GETDOCUMENTSLIST", new { @params = retrieveParams }, null);
        }

        /// <summary>
        /// Gets the process items.
        /// </summary>
        /// <returns>The process items.</returns>
        public static Task<Model.ProcessItemCollectionRequestResult> GetDocumentPositions(Model.ProcessItemRetrieveParams processItemRetrieveParams)
        {
            // Same params wrapping as the document list, so both retrieve calls share one request
            // shape.
            return WebServiceHelper.Execute<Model.ProcessItemCollectionRequestResult>("WMS.GETDOCUMENTPOSITIONS", new { @params = processItemRetrieveParams }, null);
        }

        /// <summary>
        /// Gets the Actual Content fields.
        /// </summary>
        /// <param name="processId">Process Id.</param>
        /// <param name="processPositionId">Process column Id.</param>
        /// <returns>The result of the request.</returns>
        public static Task<Model.ContentFieldsRequestResult> GetActualContentFields(string processId, string processPositionId = "")
        {
            // An empty processPositionId, the default, asks for the fields of the document itself
            // rather than of one position.
            return WebServiceHelper.Execute<Model.ContentFieldsRequestResult>("WMS.GETACTUALCONTENTFIELDS", new { processId, processPositionId }, null);
        }

        /// <summary>
        /// Process scans QR Code
        /// </summary>
        /// <returns>The document scan qr.</returns>
        /// <param name="process">Process.</param>
        /// <param name="scannedQrCode">Scanned qr code.</param>
        public static Task<Model.ProcessScanRequestResult> DocumentScanQr(Model.Process process, string scannedQrCode, string fieldCode = null)
        {
            // A null fieldCode leaves Code empty in the request; a field code sends the scan to
            // that one field instead of the whole document.
            return WebServiceHelper.Execute<Model.ProcessScanRequestResult>("WMS.DOCUMENTSCANQR", new { Process = process, ScannedQrCode = scannedQrCode, Code = fieldCode }, null);
        }

        /// <summary>
        /// Process scans QR Code
        /// </summary>
        /// <returns>The document scan qr.</returns>
        /// <param name="process">Process.</param>
        /// <param name="scannedQrCode">Scanned qr code.</param>
        public static Task<Model.ItemScanRequestResult> DocumentPositionsScanQr(Model.Process process, Model.Item item, string itemPositionTypeId, string scannedQrCode, string fieldCode = null, string processType = null)
        {
            // The scanned text travels as Code and the field code as ActualField, the reverse of
            // DocumentScanQr, where Code holds the field code.
            return WebServiceHelper.Execute<Model.ItemScanRequestResult>("WMS.POSITIONSCANCODE", new { Process = process, Item = item, itemPositionTypeId, Code = scannedQrCode, ProcessType = processType, ActualField = fieldCode }, null);
        }
        /// <summary>
        /// Deletes the document.
        /// </summary>
        /// <returns>The document.</returns>
        /// <param name="process">Process.</param>
        public static Task<Common.Core.Model.RequestResult> DeleteDocument(Model.Process process)
        {
            // The whole process object is sent, not just its id, so the server receives the
            // current local state of the document.
            return WebServiceHelper.Execute<Common.Core.Model.RequestResult>("WMS.DELETEDOCUMENT", new { @process = process }, null);
        }

       /// <summary>
       /// Saves the document.
       /// </summary>
       /// <returns>The document.</returns>
       /// <param name="process">Process.</param>
        public static Task<Model.SaveRequestResult> SaveDocument(Model.Process process)
        {
            // SaveRequestResult is returned rather than the plain RequestResult used by delete, so
            // callers can read back what the save produced.
            return WebServiceHelper.Execute<Model.SaveRequestResult>("WMS.SAVEDOCUMENT", new { @process = process }, null);
        }


        /// <summary>
        /// Deletes the document position.
        /// </summary>
        /// <returns>The document position.</returns>
        /// <param name="item">Item.</param>
        public static Task<Common.Core.Model.RequestResult> DeleteDocumentPosition(Model.Item item)
        {
            // Only the item is sent; the document it belongs to has to be identified from the item
            // itself.
            return WebServiceHelper.Execute<Common.Core.Model.RequestResult>("WMS.DELETEDOCUMENTPOSITION", new { item = item }, null);
        }

        /// <summary>
        /// Saves the document position.
        /// </summary>
        /// <returns>The document position.</returns>
        /// <param name="item">Item.</param>
        public static Task<Model.SaveRequestResult> SaveDocumentPosition(Model.Item item)
        {
            // Positions are saved one at a time here; MultiSaveProcessPositions sends a batch.
            return WebServiceHelper.Execute<Model.SaveRequestResult>("WMS.SAVEDOCUMENTPOSITION", new { item = item }, null);
        }

        /// <summary>
        /// Calls the process method.
        /// </summary>
        /// <returns>The process method.</returns>
        /// <param name="process">Process.</param>
        /// <param name="code">Code.</param>

        public static Task<Model.ProcessMethodRequestResult> CallProcessMethod(Model.Process process, string code, string printAddress)
        {
            // The code picks which server-side action runs; printAddress travels with every
            // action, and not only with printing.
            return WebServiceHelper.Execute<Model.ProcessMethodRequestResult>("WMS.CALLPROCESSMETHOD", new { process = process, code = code, printAddress }, null);
        }

        /// <summary>
        /// Calls the item method.
        /// </summary>
        /// <returns>The item method.</returns>
        /// <param name="item">Item.</param>
        /// <param name="code">Code.</param>
        public static Task<Model.ItemMethodRequestResult> CallItemMethod(Model.Item item, string code, string printAddress)
        {
            // Same action call as for documents, but the server runs it against a single position.
            return WebServiceHelper.Execute<Model.ItemMethodRequestResult>("WMS.CALLITEMMETHOD", new { item = item, code = code, printAddress }, null);
        }

		/// <summary>
		/// Calls the item method for multiple items.
		/// </summary>
		/// <returns>The item method.</returns>
		/// <param name="item">Item.</param>
		/// <param name="code">Code.</param>
        public static Task<Model.ItemMethodRequestResult> CallMultipleItemMethod(List<Model.Item> items, string code, string printAddress)
		{
            // One request carries the whole list, so the server gets every selected position in a
            // single call.
            return WebServiceHelper.Execute<Model.ItemMethodRequestResult>("WMS.CALLITEMMETHOD.MULTIPLE", new { items = items, code = code, printAddress }, null);
		}

        /// <summary>
        /// Multis the save process positions.
        /// </summary>
        /// <returns>The save process positions.</returns>
        /// <param name="items">Items.</param>
        /// <param name="code">Code.</param>
		public static Task<Model.SaveRequestResult> MultiSaveProcessPositions(List<Model.Item> items, string code)
		{
			// All items go in one request under a single code.
			return WebServiceHelper.Execute<Model.SaveRequestResult>("WMS.MULTEDIT.ITEMSAVE", new { items = items, code = code }, null);
		}

		/// <summary>
		/// Calls the process method from multy select list.
		/// </summary>
		/// <returns>The multiple process method.</returns>
		/// <param name="processes">Processes.</param>
		/// <param name="code">Code.</param>
        public static Task<Model.ProcessMethodRequestResult> CallMultipleProcessMethod(List<Model.Process> processes, string code, string printAddress)
		{
            // Batch form of CallProcessMethod: one action code applied to every selected document
            // in one request.
            return WebServiceHelper.Execute<Model.ProcessMethodRequestResult>("WMS.CALLPROCESSMETHOD.MULTIPLE", new { processes = processes, code = code, printAddress }, null);
		}
        /// <summary>
        /// Asks the server whether checking or unchecking this document in a multi-select list is
        /// allowed; the flag carries the new state.
        /// </summary>
        public static Task<Model.CheckValidRequestResult> MultiSelectProcessValid(Model.Process process, bool processIsChecked)
        {
            return WebServiceHelper.Execute<Model.CheckValidRequestResult>("WMS.MULTIPLE.CHOOSEPROCESS", new { Process = process, ProcessIsChecked = processIsChecked }, null);
        }

        /// <summary>
        /// Position version of the multi-select check; the owning process is sent along with the
        /// item.
        /// </summary>
        public static Task<Model.CheckValidRequestResult> MultiSelectItemValid(Model.Process process, Model.Item item, bool itemIsChecked)
        {
            return WebServiceHelper.Execute<Model.CheckValidRequestResult>("WMS.MULTIPLE.CHOOSEITEM", new { Process = process, Item = item, ItemIsChecked = itemIsChecked }, null);
        }
    }
}
