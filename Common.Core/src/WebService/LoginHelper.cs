using System.Threading.Tasks;
using Common.Core.Helpers;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Common.Core.WebService
{
    /// <summary>
    /// Password sign-in and the silent sign-in from the stored session or a remembered account.
    /// </summary>
    public static class LoginHelper
    {
        public static async Task<LoginInfo> Login(string login, string password, bool remember, string url)
        {
            var body = new { Login = login, Password = password, AppId = ApplicationBase.Current?.AppId };
            var info = JsonConvert.DeserializeObject<LoginInfo>(await WebServiceHelper.Post(WebServiceHelper.GetUrl("Login", url), body));
            if (info == null || !info.Success)
            {
                Settings.Ticket = string.Empty;
                return info;
            }

            Settings.Url = url;
            Settings.Ticket = info.Ticket;
            Settings.UserLogin = login.ToUpper();
            Settings.UserName = info.UserName;
            Settings.UserId = info.Id;
            if (remember)
                Settings.Utility.Save(new Account { Login = login.ToUpper(), Password = password, ServerUrl = url });

            MessagingCenter.Send(ApplicationBase.Current, ApplicationBase.AuthenticationComplete);
            return info;
        }

        /// <summary>
        /// A live stored ticket signs in as it is; otherwise a remembered account for the current server
        /// signs in again. The remembered credential comes back in MemoryPassword either way.
        /// </summary>
        public static async Task<LoginInfo> TryLoginFromCurrentSessionOrSecureStorage()
        {
            var account = Settings.RememberMe ? Settings.Utility.FindAccountForService(Settings.Url) : null;
            var memory = account == null ? null : new PasswordCredential { Login = account.Login, Password = account.Password };

            if (Settings.IsAutenticated)
            {
                var body = new { Ticket = Settings.Ticket };
                var info = JsonConvert.DeserializeObject<LoginInfo>(await WebServiceHelper.Post(WebServiceHelper.GetUrl("CheckTicket"), body));
                if (info != null && info.Success)
                {
                    info.MemoryPassword = memory;
                    MessagingCenter.Send(ApplicationBase.Current, ApplicationBase.AuthenticationComplete);
                    return info;
                }
                Settings.Ticket = string.Empty;
            }

            if (memory == null)
                return new LoginInfo { Success = false };

            var result = await Login(memory.Login, memory.Password, true, Settings.Url) ?? new LoginInfo();
            result.MemoryPassword = memory;
            return result;
        }

        /// <summary>
        /// Ends the session on the server and forgets the ticket.
        /// </summary>
        public static async Task Logout()
        {
            var ticket = Settings.Ticket;
            Settings.Ticket = string.Empty;
            if (!string.IsNullOrEmpty(ticket))
                await WebServiceHelper.Post(WebServiceHelper.GetUrl("Logout"), new { Ticket = ticket }, 1);
        }
    }
}
