using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A SearchBar under its own name (the list filters of the Wms pages).
    /// </summary>
    public class MinimalSearchBar : SearchBar
    {
    }
}
