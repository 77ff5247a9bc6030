/*
 * Enumerates the aggregation choices Maximum, Minimum, Average, Summ and Number.
 */
namespace Wms.Model
{
    public enum AggregationFuction
    {
        Maximum,
        Minimum,
        Average,
        Summ,
        Number
    }
}
