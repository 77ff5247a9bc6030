/*
 * Supplies the SQLite connection that repositories fetch through DependencyService.
 */
namespace Common.Core.Helpers
{
    using SQLite;

    public interface ISqLite
    {
        SQLiteConnection Connection { get; }
    }
}
