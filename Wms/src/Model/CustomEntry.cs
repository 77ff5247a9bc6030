/*
 * Extended entry implementing ICustomField that adds field name, required flag, data type, default
 * value, length and precision.
 */
using Common.Core.Controls;

namespace Wms.Model
{
    public class CustomEntry : ExtendedEntry, ICustomField
    {
        public string Name { get; set; }

        public bool IsRequired { get; set; }

        public DataType Type { get; set; }

        public int Length { get; set; }

        public int Precision { get; set; }

        public object DefaultValue { get; set; }
    }
}
