namespace Common.Core.Tools
{
    /// <summary>
    /// MessagingCenter message names shared by all apps. Each value equals its name; the apps
    /// derive their own Messages class from this one and add their names there.
    /// </summary>
    public class Messages
    {
        /// <summary>
        /// Sent with the ApplicationBase after a successful sign-in.
        /// </summary>
        public const string AuthenticationComplete = "AuthenticationComplete";

        /// <summary>
        /// Sent with the ApplicationBase and the LocationTrackingParameters read at start.
        /// </summary>
        public const string LocationTrackingParametersReceived = "LocationTrackingParametersReceived";

        /// <summary>
        /// Sent with the ApplicationBase when the detail navigation page is replaced.
        /// </summary>
        public const string NavigationPageChanged = "NavigationPageChanged";

        /// <summary>
        /// Sent with the ApplicationBase and the WebServiceURLViewModel of the chosen server.
        /// </summary>
        public const string UrlChanged = "UrlChanged";

        /// <summary>
        /// Sent by the settings page after the culture has changed.
        /// </summary>
        public const string LanguageChanged = "LanguageChanged";

        /// <summary>
        /// Sent with the ApplicationBase when a web-service call fails.
        /// </summary>
        public const string WebServiceExceptionOccured = "WebServiceExceptionOccured";

        /// <summary>
        /// Sent with the ApplicationBase and an HTML string to show in the in-app browser.
        /// </summary>
        public const string OpenBrowserHtml = "OpenBrowserHtml";

        /// <summary>
        /// Sent with the ApplicationBase and a URI string to open in the in-app browser.
        /// </summary>
        public const string OpenBrowserUri = "OpenBrowserUri";

        /// <summary>
        /// Sent with the ApplicationBase and a widget code to show in the in-app browser.
        /// </summary>
        public const string OpenWidget = "OpenWidget";

        /// <summary>
        /// Sent with the ApplicationBase and the Uri of a deep link opened from outside.
        /// </summary>
        public const string IncomingUrl = "IncomingUrl";
    }
}
