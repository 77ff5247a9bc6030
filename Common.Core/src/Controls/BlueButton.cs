using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// The suite's main action button: white text on blue. XAML may still override both colours.
    /// </summary>
    public class BlueButton : Button
    {
        public BlueButton()
        {
            BackgroundColor = Color.FromHex("#2196F3");
            TextColor = Color.White;
        }
    }
}
