using Xamarin.Forms;

namespace Common.Core.View
{
    /// <summary>
    /// The in-app browser: an address, or HTML given through Html.
    /// </summary>
    public class WebBrowserPage : ContentPage
    {
        private readonly WebView _webView = new WebView();

        public WebBrowserPage()
        {
            Content = _webView;
        }

        public WebBrowserPage(string uri) : this()
        {
            _webView.Source = new UrlWebViewSource { Url = uri };
        }

        public string Html
        {
            set { _webView.Source = new HtmlWebViewSource { Html = value }; }
        }
    }
}
