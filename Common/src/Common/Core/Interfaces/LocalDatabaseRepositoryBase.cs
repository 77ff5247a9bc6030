/*
 * Wraps one SQLite connection in typed create, read, update and delete calls, with one table per
 * element type. The constructor fetches the connection from DependencyService, then creates the
 * table named after TElement if sqlite_master lists no such table. Each method checks the
 * connection first. When no ISqLite is registered, reads return an empty list or default, and
 * writes return 0 or do nothing.
 */
namespace Common.Core.Interfaces
{
    using System.Collections.Generic;
    using Common.Core.Helpers;
    using SQLite;
    using Xamarin.Forms;

    /// <summary>
    /// The local db repository base.
    /// </summary>
    public class LocalDatabaseRepositoryBase<TElement, TKey> : ILocalDatabaseRepository<TElement, TKey> where TElement : new()
    {
        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <value>The database.</value>
        protected SQLiteConnection Database { get; }

        public LocalDatabaseRepositoryBase()
        {
            var sqLite = DependencyService.Get<ISqLite>();

            if(sqLite == null) return;

            Database = sqLite.Connection;

            // The lookup uses the bare CLR type name, which is the table name sqlite-net creates
            // for TElement.
            var tableName = typeof (TElement).Name;
            var sql = "SELECT name FROM sqlite_master WHERE type='table' AND name=?";
            // ExecuteScalar yields the table name when a row matches and null when none does, so a
            // null or empty result means the table is missing.
            var tableExists = !string.IsNullOrEmpty(Database?.CreateCommand(sql, tableName).ExecuteScalar<string>());

            if(!tableExists)
            {
                Database?.CreateTable<TElement>();
            }
        }

        /// <summary>
        /// Метод удаляет текущую таблицу из базы данних
        /// </summary>
        public void DropTable()
        {
            Database?.DropTable<TElement>();
        }

        /// <summary>
        /// Retrieves all data.
        /// </summary>
        public IEnumerable<TElement> Retrieve()
        {
            if(Database == null)
                return new List<TElement>();

            // Returns a lazy TableQuery, so rows are read only when the caller enumerates the
            // result.
            return Database.Table<TElement>();
        }

        /// <summary>
        /// Retrieve the specified key.
        /// </summary>
        /// <returns>The retrieve.</returns>
        /// <param name="key">Key.</param>
        public TElement Retrieve(TKey key)
        {
            if(Database == null)
                return default(TElement);

            // sqlite-net's Get throws when no row has this primary key; only the
            // missing-connection branch returns default.
            return Database.Get<TElement>(key);
        }

        /// <summary>
        /// Method that save data list with the database
        /// </summary>
        public void Save(IEnumerable<TElement> elements)
        {
            // The true argument runs every insert inside one transaction, so a failure partway
            // rolls back the whole batch.
            Database?.InsertAll(elements, true);
        }

        /// <summary>
        /// Method that save data with the database
        /// </summary>
        [System.Obsolete("Метод сохранения должен возвращать результат. Используйте метод SaveRecord")]
        public void Save(TElement element)
        {
            Database?.InsertOrReplace(element);
        }

        public int SaveRecord(TElement element)
        {
            if(Database == null) return 0;

            return Database.InsertOrReplace(element);
        }

        /// <summary>
        /// Unlike SaveRecord, a plain Insert does not replace an existing row that has the same
        /// primary key.
        /// </summary>
        public int InsertRecord(TElement element)
        {
            if(Database == null) return 0;

            return Database.Insert(element);
        }

        [System.Obsolete("Метод обновления должен возвращать результат. Используйте метод UpdateRecord")]
        public void Update(TElement element)
        {
            Database?.Update(element);
        }

        public int UpdateRecord(TElement element)
        {
            if(Database == null) return 0;

            return Database.Update(element);
        }

        public void Update(IEnumerable<TElement> elements)
        {
            Database?.UpdateAll(elements);
        }

        public int DeleteRecord(TElement element)
        {
            if(Database == null) return 0;

            return Database.Delete(element);
        }

        public int DeleteRecordByKey(object key)
        {
            if(Database == null) return 0;

            // The key is matched against TElement's primary key column, and the count of deleted
            // rows is returned.
            return Database.Delete<TElement>(key);
        }

        public int DeleteAllRecords()
        {
            if(Database == null) return 0;

            // Removes every row but keeps the table itself, whereas DropTable removes the table.
            return Database.DeleteAll<TElement>();
        }
    }
}
