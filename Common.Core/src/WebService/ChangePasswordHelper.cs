/*
 * Changes the signed-in user's password on the server and, if asked, replaces the remembered
 * credentials. ChangePasssword checks its inputs and the connection, then runs changePassword
 * through WebServiceHelper.GetSafe. changePassword in turn runs the retrying
 * changePassWithReconnect, deserializes its JSON reply and toasts any failure. Settings supplies
 * the URL, login, ticket and culture for the request, and receives the new credentials on success.
 * Null means no request was made or no usable reply came back, while a result with Success false
 * carries the server's reason.
 */
using Acr.UserDialogs;
using Common.Core.Helpers;
using Common.Core.Properties;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Common.Core.WebService
{
    public static class ChangePasswordHelper
    {
        /// <summary>
        /// Returns null without sending anything when either password is empty or the connection
        /// check gives an empty string.
        /// </summary>
        public static async Task<ChangePasswordInfo> ChangePasssword(string oldPassword, string newPassword, bool remember)
        {
            if (string.IsNullOrEmpty(oldPassword) || string.IsNullOrEmpty(newPassword))
            {
                return null;
            }
            //Check exist connection.
            var connection = await ConnectionHelper.CheckConnection(Settings.Url, false);
            if (string.IsNullOrEmpty(connection))
            {
                return null;
            }
            var result = await WebServiceHelper.GetSafe(changePassword(oldPassword, newPassword), true);
            if (result == null)
            {
                return null;
            }
            if (!result.Success)
            {
                return result;
            }
            // The old entry for this login and server is deleted before the new password is saved,
            // and the login is stored upper-cased.
            if (remember)
            {
                Settings.Utility.Delete(Settings.UserLogin, Settings.ServerId);
                Settings.Utility.Save(new Account()
                {
                    Login = Settings.UserLogin.ToUpper(),
                    Password = newPassword,
                    ServerUrl = Settings.ServerId
                });
            }
            return result;
        }

        private static async Task<ChangePasswordInfo> changePassword(string oldPassword, string newPassword)
        {
            var json = await WebServiceHelper.GetSafe(changePassWithReconnect(oldPassword, newPassword), true);
            // If the reply cannot be read as a ChangePasswordInfo, result is null and only the
            // generic cannot-change message is shown.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ChangePasswordInfo>(json);
            if (result != null)
            {
                if (!result.Success)
                {
                    UserDialogs.Instance.Toast(!string.IsNullOrEmpty(result.FailReason) ? result.FailReason : Resources.CannotChangePassword);
                }
            }
            else
            {
                // The server gave a response that cannot be read.
                UserDialogs.Instance.Toast(Resources.CannotChangePassword);
            }
            return result;
        }
        private static async Task<string> changePassWithReconnect(string oldPassword, string newPassword, int trys = 0)
        {        
            // Makes up to three attempts, fewer if trys starts above zero. An exception shows a
            // toast and is tracked, an empty reply is retried silently, and an empty string is
            // returned after the last failure.
            while (trys < 3)
            {
                bool success = true;
                string responseStr = null;
                try
                {
                    var postContentItemsRoomModel = new
                    {
                        Login = Settings.UserLogin,
                        OldPassword = oldPassword,
                        NewPassword = newPassword,
                        Ticket = Settings.Ticket,
                    };
                    // Splits Settings.Url at '?' and puts the method path before the query, so A?q
                    // becomes A/ChangePassword?q&pureJson= and A with no query becomes
                    // A/ChangePassword?&pureJson=.
                    var url = new Uri(string.Format("{0}/ChangePassword?{1}&pureJson=", Settings.Url.Split('?')[0], Settings.Url.Split('?').Length > 1 ? Settings.Url.Split('?')[1] : string.Empty));
                    var client = HttpClientHelper.GetHttpClient(false);
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    var content = Newtonsoft.Json.JsonConvert.SerializeObject(postContentItemsRoomModel);
                    var request = new HttpRequestMessage(HttpMethod.Post, url);
                    // The request carries the user's culture in Accept-Language and the session
                    // ticket in the JSON body.
                    request.Headers.AcceptLanguage.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue(Settings.Culture));
                    request.Content = new StringContent(content, Encoding.UTF8, "application/json");
                    var responce = await client.SendAsync(request);
                    responseStr = await responce.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    success = false;
                    UserDialogs.Instance.Toast(Resources.CannotConnectToServer);
                    ApplicationBase.TrackException(ex);
                }
                if (success && string.IsNullOrEmpty(responseStr))
                {
                    success = false;
                }
                if (success)
                {
                    return responseStr;
                }
                trys++;
                responseStr = null;
            }
            return string.Empty;
        }
    }
}
