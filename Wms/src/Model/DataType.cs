/*
 * Enumerates kinds of field input, such as numeric or text entry, date picker, switch and
 * Expression.
 */
namespace Wms.Model
{
    public enum DataType
    {
        NumericEntry,
        TextEntry,
        DatePicker,
        Switch,
        AutoComplete,
        Expression,
        Default
    }
}
