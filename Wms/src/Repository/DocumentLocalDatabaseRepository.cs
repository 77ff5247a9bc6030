/*
 * Keeps scanned documents in a local SQLite table, one row per type and QR code. Each row holds
 * the whole Process as JSON, plus its type, QR code, timestamp and sync flag. Reads filter rows by
 * type and sync state, then turn the JSON back into Process objects. Saving rejects a duplicate
 * type and QR pair. Insert, update and delete report their outcome through toasts, while
 * UpdateWithoutMessages updates silently for background sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Common.Core.Interfaces;
using SQLite;
using Wms.Model;
using Wms.Resources;

namespace Wms.Repository
{
    public class DocumentLocalDatabaseRepository : LocalDatabaseRepositoryBase<LocalDatabaseProcess, string>
    {
        private static DocumentLocalDatabaseRepository _instance;

        private DocumentLocalDatabaseRepository()
        {
        }

        public static DocumentLocalDatabaseRepository Instance
        {
            get
            {
                // The private constructor and this instance, created on first access, make every
                // caller share one repository.
                return _instance ?? (_instance = new DocumentLocalDatabaseRepository());
            }
        }

        public List<Process> RetrieveDocuments(string processType)
        {
            // The type filter is applied to what Retrieve returns, and then each row's JSON is
            // turned back into a Process.
            return ToProcessList(Retrieve().Where(document => document.Type == processType));
        }

        public List<Process> RetrieveDocumentsForSync(string processType)
        {
            // The added IsSync check means only documents not yet uploaded are returned.
            return ToProcessList(Retrieve().Where(document => document.Type == processType && !document.IsSync));
        }

        public bool SaveDocument(Process process)
        {
            // Type plus QR code is exactly what forms LocalDatabaseKey, so this check turns away a
            // document that matches an existing primary key.
            var documentsWithSameQr = Retrieve().Where(document => document.Type == process.Type && document.QrCode == process.QrCode).ToList();
            if (documentsWithSameQr.Count != 0)
            {
                UserDialogs.Instance.Toast(WmsResources.BarcodeWasScannedEarlier);
                return false;
            }
                
            // A positive count from InsertRecord counts as success; anything else shows an error
            // toast and returns false.
            var result = InsertRecord(ToLocalDatabaseProcess(process)) > 0;
            if (!result)
            {
                UserDialogs.Instance.Toast(WmsResources.ErrorSavingDocument);
            }
            return result;
        }

        public bool UpdateDocument(Process process)
        {
            var result = UpdateRecord(ToLocalDatabaseProcess(process)) > 0;
            if (result)
            {
                UserDialogs.Instance.Toast(WmsResources.DocumentSuccessfullySaved);
                return true;
            }
            UserDialogs.Instance.Toast(WmsResources.ErrorSaving);
            return false;
        }

        public void UpdateWithoutMessages(Process process)
        {
            // Skips the toasts and the result check.
            Update(ToLocalDatabaseProcess(process));
        }

        private IEnumerable<LocalDatabaseProcess> ToLocalDatabaseProcesses(List<Process> processes)
        {
            // The key must use the same {type}-{qrCode} format that DeleteDocument builds, or
            // deletes would not find the row.
            return processes.Select(process => new LocalDatabaseProcess
            {
                Type = process.Type,
                QrCode = process.QrCode,
                DateAdd = process.TimeStamp,
                IsSync = process.IsSync,
                Process = process,
                LocalDatabaseKey = string.Format("{0}-{1}", process.Type, process.QrCode)
            });
        }

        private LocalDatabaseProcess ToLocalDatabaseProcess(Process process)
        {
            // Reuses the list mapping for a single process by wrapping it in a list and taking the
            // only result.
            return ToLocalDatabaseProcesses(new List<Process> { process }).First();
        }

        public bool DeleteDocument(Process process)
        {
            var key = string.Format("{0}-{1}", process.Type, process.QrCode);
            var result = DeleteRecordByKey(key) > 0;
            if (!result)
            {
                UserDialogs.Instance.Toast(WmsResources.FailedDeleteDocument);
            }
            return result;
        }

        public void DropTable()
        {
            base.DropTable();
        }

        private static List<Process> ToProcessList(IEnumerable<LocalDatabaseProcess> result)
        {
            return result.Select(document => document.Process).ToList();
        }
    }

    [Table("LocalDatabaseProcess")]
    public class LocalDatabaseProcess
    {
        /// <summary>
        /// {type}-{qrCode}
        /// </summary>
        [Column("LocalDatabaseKey"), PrimaryKey]
        public string LocalDatabaseKey { get; set; }

        [Column("Type")]
        public string Type { get; set; }

        [Column("QrCode")]
        public string QrCode { get; set; }

        [Column("DateAdd")]
        public DateTime DateAdd { get; set; }

        [Column("IsSync")]
        public bool IsSync { get; set; }

        [Column("SerializedProcess")]
        public string SerializedProcess { get; set; }

        private void serialize(Process process)
        {
            SerializedProcess = Newtonsoft.Json.JsonConvert.SerializeObject(process);
        }


        /// <summary>
        /// Not mapped to a column. The getter deserializes SerializedProcess on every read, so each
        /// read yields a new Process, and edits to it are not stored unless it is assigned back.
        /// </summary>
        [Ignore]
        public Process Process
        {
            get
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<Process>(SerializedProcess);
            }
            set
            {
                // Serializes the process now and subscribes to its content's ElementChanged event,
                // so later content edits serialize the same object into SerializedProcess again.
                serialize(value);
                value.Content.ElementChanged += (sender, args) => serialize(value);
            }
        }
    }
}
