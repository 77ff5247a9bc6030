using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// An Entry under its own name; also the base of the field entries of the Wms pages.
    /// </summary>
    public class ExtendedEntry : Entry
    {
    }
}
