using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A ViewCell for rows that act through their own buttons and gestures rather than through
    /// row selection.
    /// </summary>
    public class NonSelectableViewCell : ViewCell
    {
    }
}
