using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Properties;
using Common.EUSign;
using Newtonsoft.Json.Linq;

namespace Common.Core.Helpers
{
    public static class ConnectionHelper
    {
        /// <summary>
        /// Asks the server at the address whether it answers; returns the address, or an empty string
        /// when it does not (with a toast when showError is set).
        /// </summary>
        public static async Task<string> CheckConnection(string url, bool showError)
        {
            try
            {
                var reply = await HttpClientHelper.GetHttpClient(false).GetStringAsync(WebServiceHelper.GetUrl("CheckConnection", url));
                if (JObject.Parse(reply).Value<bool>("SUCCESS"))
                    return url;
            }
            catch (Exception e)
            {
                ApplicationBase.TrackException(e);
            }
            if (showError)
                UserDialogs.Instance.Toast(Resources.CannotConnectToServer);
            return string.Empty;
        }

        /// <summary>
        /// Opens the secure gateway of the current secure address with its saved key; returns the
        /// local port as the connection id, or an empty string.
        /// </summary>
        public static async Task<string> EstablishSecureConnection(string url)
        {
            var urls = Settings.Urls;
            var service = urls.FirstOrDefault(u => u.IsCurrent && u.IsSecure);
            if (service == null)
                return string.Empty;

            var loading = UserDialogs.Instance.Loading(Resources.EstablishingSecureConnection);
            var connection = service.UseHardwareKey && service.HardwareKey != null
                ? await SignatureManager.SecurityConnect(service.HardwareKey, service.CertificationCenter, service.Title, service.GatewayAddress, service.GatewayPort, loading, true)
                : await SignatureManager.SecurityConnect(service.FileKeyName, service.CertificationCenter, service.Title, service.GatewayAddress, service.GatewayPort, loading);
            loading.Hide();

            if (!connection.Success)
            {
                UserDialogs.Instance.Toast(connection.Error);
                return string.Empty;
            }

            // A new tunnel listens on a new local port: the saved address follows it, as when it was first connected.
            service.FullWebServiceUrl = new UriBuilder(service.FullWebServiceUrl) { Port = connection.LocalPort }.Uri.ToString();
            service.LocalPort = connection.LocalPort;
            Settings.Urls = urls;
            Settings.Url = service.FullWebServiceUrl;
            return connection.LocalPort.ToString();
        }
    }
}
