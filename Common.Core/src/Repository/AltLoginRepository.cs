/*
 * Sends the alternative sign-in requests to the web service. Each method names one operation,
 * passes the caller's values as an anonymous object and uses one shared options instance, so every
 * call goes out without the user's session. Only CheckPasswordRecovery changes the reply before
 * returning it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Core.Repository
{
    /// <summary>
    /// The alternative sign-ins; they need no session. authType: 0 SMS, 1 e-mail, 2 QR, 3 Google,
    /// 4 Facebook, 5 signature.
    /// </summary>
    public static class AltLoginRepository
    {
        /// <summary>
        /// One shared instance that marks every call in this class as anonymous; all four methods
        /// pass it.
        /// </summary>
        static readonly ExecuteParameters Anonymous = new ExecuteParameters { IsAnonymous = true };

        public static Task<Dictionary<string, object>> LoginAlternative(string id, int authType) =>
            WebServiceHelper.Execute<Dictionary<string, object>>("LOGIN.ALTERNATIVE", new { Id = id, AuthType = authType }, Anonymous);

        public static Task<Dictionary<string, object>> CheckTempPasswordAlt(string password, string ticket) =>
            WebServiceHelper.Execute<Dictionary<string, object>>("LOGIN.CHECKTEMPPASSWORD", new { Password = password, Ticket = ticket }, Anonymous);

        /// <summary>
        /// This is the only method that awaits its reply: a null reply is replaced by an empty
        /// dictionary, so callers never receive null from it.
        /// </summary>
        public static async Task<Dictionary<string, object>> CheckPasswordRecovery() =>
            await WebServiceHelper.Execute<Dictionary<string, object>>("LOGIN.CHECKPASSWORDRECOVERY", new { }, Anonymous)
            ?? new Dictionary<string, object>();

        public static Task<Dictionary<string, object>> GetAuthDataForSign() =>
            WebServiceHelper.Execute<Dictionary<string, object>>("LOGIN.GETAUTHDATAFORSIGN", new { }, Anonymous);
    }
}
