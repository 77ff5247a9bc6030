using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// Shows HTML text (Text) in TextColor. It is a Label in HTML mode, so Text, TextProperty,
    /// TextColor, gestures and InputTransparent are the Label's own.
    /// </summary>
    public class HtmlView : Label
    {
        public HtmlView()
        {
            TextType = TextType.Html;
        }
    }
}
