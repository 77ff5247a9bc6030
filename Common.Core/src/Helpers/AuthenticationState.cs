using Xamarin.Auth;

namespace Common.Core.Helpers
{
    /// <summary>
    /// Holds the OAuth authenticator while its sign-in runs, so the platform's redirect handler can
    /// reach it.
    /// </summary>
    public static class AuthenticationState
    {
        public static OAuth2Authenticator Authenticator { get; set; }
    }
}
