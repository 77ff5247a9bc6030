using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A ListView under its own name (the message lists of the chat pages).
    /// </summary>
    public class NoScrollableListView : ListView
    {
    }
}
