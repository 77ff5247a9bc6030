/*
 * Nullable time picker implementing ICustomField with field name, required flag, data type and
 * default value.
 */
using Common.Core.Controls;

namespace Wms.Model
{
    public class CustomTimePicker : NullableTimePicker, ICustomField
    {
        public string Name { get; set; }
        public bool IsRequired { get; set; }
        public DataType Type { get; set; }
        public object DefaultValue { get; set; }
    }
}
