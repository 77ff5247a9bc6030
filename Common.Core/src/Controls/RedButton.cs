using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A button for cancelling or destructive actions: white text on red.
    /// </summary>
    public class RedButton : Button
    {
        public RedButton()
        {
            BackgroundColor = Color.FromHex("#E53935");
            TextColor = Color.White;
        }
    }
}
