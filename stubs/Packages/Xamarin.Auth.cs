// Stand-in: Xamarin.Auth (OAuth sign-in: the provider login is the text the person types on the device).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Stubs;

namespace Xamarin.Auth
{
    public class Account
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class OAuth2Authenticator
    {
        /// <summary>
        /// The client secret, redirect URL and token URL are dropped, because no browser opens and
        /// no code is exchanged for a token as in Xamarin.Auth.
        /// </summary>
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl)
        {
            ClientId = clientId;
            Scope = scope;
            AuthorizeUrl = authorizeUrl;
        }

        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl,
            Func<IDictionary<string, string>, Task<string>> getUsernameAsync, bool isUsingNativeUI)
            : this(clientId, clientSecret, scope, authorizeUrl, redirectUrl, accessTokenUrl)
        {
        }

        /// <summary>
        /// The username callback and the native-UI flag are ignored.
        /// </summary>
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl,
            Func<IDictionary<string, string>, Task<string>> getUsernameAsync, bool isUsingNativeUI)
            : this(clientId, null, scope, authorizeUrl, redirectUrl, null)
        {
        }

        public string ClientId { get; }
        public string Scope { get; }
        public Uri AuthorizeUrl { get; }
        public bool AllowCancel { get; set; } = true;

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        internal void OnCompleted(Account account) => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        internal void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        /// <summary>
        /// Asks the device for the provider login. The text given becomes the account's access_token; a cancel completes
        /// without an account, an empty answer is an error.
        /// </summary>
        public void Login(OAuth2Authenticator authenticator)
        {
            LoginAsync(authenticator);
        }

        static async void LoginAsync(OAuth2Authenticator authenticator)
        {
            var provider = authenticator.AuthorizeUrl?.Host;
            var answer = await DeviceSeam.Ask(new DeviceRequest { Kind = DeviceRequestKind.SignIn, Title = provider, Text = authenticator.Scope });
            // With AllowCancel off, a cancel (null) falls through to the error branch.
            if (answer == null && authenticator.AllowCancel)
            {
                authenticator.OnCompleted(null);
            }
            else if (string.IsNullOrEmpty(answer))
            {
                authenticator.OnError("No sign-in was given at " + provider + ".");
            }
            else
            {
                var account = new Account();
                // The typed text is used directly as the token, with no request to the provider.
                account.Properties["access_token"] = answer;
                authenticator.OnCompleted(account);
            }
        }
    }
}
