/*
 * Lists seven comparison modes, from NoComparison through Contains and Between.
 */
namespace Wms.Model
{
    public enum ComparisonType
    {
        NoComparison,
        More,
        Less,
        Equally,
        NotEqual,
        Contains,
        Between
    }
}
