/*
 * Local-database repository for Process records keyed by string. Beyond the base repository, it
 * adds queries by process type, including a separate one for sync, and save and update for one
 * record or a list.
 */
using System.Collections.Generic;
using Common.Core.Interfaces;
using Wms.Model;

namespace Wms.Repository
{
    public interface IDocumentLocalDatabaseRepository : ILocalDatabaseRepository<Process, string>
    {

        List<Process> RetrieveDocuments(string processType);
        List<Process> RetrieveDocumentsForSync(string processType);

        void SaveDocument(Process process);

        void SaveAllDocuments(List<Process> process);

        void UpdateDocument(Process process);

        void UpdateAllDocuments(List<Process> process);
    }
}
