/*
 * Xamarin.Forms switch carrying a field name, data type and default value.
 */
using Xamarin.Forms;

namespace Wms.Model
{
    public class CustomSwitch : Switch
    {
        public string Name { get; set; }

        public DataType Type { get; set; }

        public object DefaultValue { get; set; }
    }
}
