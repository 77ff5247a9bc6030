/*
 * Adds a bindable Link string to a WebView. Each change replaces Source with a URL source for the
 * new address, or clears it when the address is null or empty, so binding Link drives what the
 * view shows.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A WebView that opens the page at Link.
    /// </summary>
    public class WebBrowser : WebView
    {
        public static readonly BindableProperty LinkProperty =
            BindableProperty.Create(nameof(Link), typeof(string), typeof(WebBrowser), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((WebBrowser)bindable).Source = string.IsNullOrEmpty((string)newValue) ? null : new UrlWebViewSource { Url = (string)newValue });

        public string Link
        {
            get { return (string)GetValue(LinkProperty); }
            set { SetValue(LinkProperty, value); }
        }
    }
}
