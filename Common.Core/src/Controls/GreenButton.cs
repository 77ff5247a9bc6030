using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A button for a positive next step: white text on green.
    /// </summary>
    public class GreenButton : Button
    {
        public GreenButton()
        {
            BackgroundColor = Color.FromHex("#43A047");
            TextColor = Color.White;
        }
    }
}
