/*
 * Distinguishes page lists of processes from page lists of items.
 */
namespace Wms.Helpers
{
    public enum PageListType
    {
        Processes,
        Items
    }
}
