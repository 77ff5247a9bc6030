using System.Runtime.CompilerServices;
using Common.Core.Interfaces;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// Shows HTML text (Text) in TextColor. It is a Label in HTML mode, so Text, TextProperty,
    /// TextColor, gestures and InputTransparent are the Label's own. The app's link replacer turns
    /// links in the text into the app's own links.
    /// </summary>
    public class HtmlView : Label
    {
        public HtmlView()
        {
            TextType = TextType.Html;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != TextProperty.PropertyName)
                return;
            var replaced = DependencyService.Get<ILinkReplacer>()?.Exec(Text);
            if (replaced != null && replaced != Text)
                Text = replaced;
        }
    }
}
