/*
 * Nullable date picker with a field name, required flag, data type, default value and a WasCleaned
 * flag.
 */
using Common.Core.Controls;

namespace Wms.Model
{
    public class CustomDatePicker : NullableDatePicker, ICustomField
    {
        public string Name { get; set; }
        public bool IsRequired { get; set; }
        public DataType Type { get; set; }
        public object DefaultValue { get; set; }
        public bool WasCleaned { get; set; }
    }
}
