using System.IO;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A WebView showing the document to print at Uri: a URL, or a local file path, which is
    /// opened as a file:// address.
    /// </summary>
    public class WebViewPrint : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(WebViewPrint), null,
                propertyChanged: (bindable, oldValue, newValue) => ((WebViewPrint)bindable).showUri((string)newValue));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        private void showUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                Source = null;
                return;
            }

            var url = Path.IsPathRooted(uri) ? new System.Uri(uri).AbsoluteUri : uri;
            Source = new UrlWebViewSource { Url = url };
        }
    }
}
