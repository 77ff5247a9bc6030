/*
 * Plain data models: the outcome of a login and of a password change, as read from server replies,
 * and a stored account whose JSON field names the attributes fix in upper case.
 */
using Common.Core.WebService;
using Newtonsoft.Json;

namespace Common.Core
{
    public class LoginInfo
    {
        public bool Success { get; set; }
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Ticket { get; set; }
        public string FailReason { get; set; }
        public bool NeedChangePassword { get; set; }

        public bool TempPasswordRequired { get; set; }
        public string TempPasswordMessage { get; set; }
        public PasswordCredential MemoryPassword { get; set; }
    }

    /// <summary>
    /// ChangePasswordHelper deserializes server replies into this type and shows FailReason, when
    /// present, on failure.
    /// </summary>
    public class ChangePasswordInfo
    {
        public bool Success { get; set; }
        public string FailReason { get; set; }
    }
}

namespace Common.Core.WebService
{
    public class Account
    {
        [JsonProperty("LOGIN")]
        public string Login { get; set; }
        [JsonProperty("PASSWORD")]
        public string Password { get; set; }
        [JsonProperty("SERVERURL")]
        public string ServerUrl { get; set; }
    }
}
