/*
 * Xamarin.Forms label that carries a field name alongside its text.
 */
using Xamarin.Forms;

namespace Wms.Model
{
    public class CustomLabel : Label
    {
        public string Name { get; set; }
    }
}
