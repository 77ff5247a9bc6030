namespace Common.Core.Interfaces
{
    using System.Collections.Generic;

    /// <summary>
    /// TKey is contravariant, so a repository keyed by object can stand in for one with a narrower
    /// key type.
    /// </summary>
    public interface ILocalDatabaseRepository<TElement, in TKey> where TElement : new()
    {

        /// <summary>
        /// Retrieve all data
        /// </summary>
        IEnumerable<TElement> Retrieve();

        /// <summary>
        /// Retrieve the specified key.
        /// </summary>
        /// <returns>The retrieve.</returns>
        /// <param name="key">Key.</param>
        TElement Retrieve(TKey key);

        /// <summary>
        /// Saves the data.
        /// </summary>
        /// <param name="elements">Elements.</param>
        void Save(IEnumerable<TElement> elements);

        /// <summary>
        /// Saves the element.
        /// </summary>
        /// <param name="element">Element.</param>
        [System.Obsolete]
        void Save(TElement element);

        /// <summary>
        /// Returns the affected row count, unlike the obsolete Save overload.
        /// </summary>
        int SaveRecord(TElement element);

        /// <summary>
        /// Метод удаляет таблицу из базы данных
        /// </summary>
        void DropTable();
    }
}
