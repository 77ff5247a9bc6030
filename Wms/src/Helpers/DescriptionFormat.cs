/*
 * Enumerates two description layouts, Sequential and Grid.
 */
namespace Wms.Helpers
{
    public enum DescriptionFormat
    {
        Sequential,
        Grid,
    }
}
