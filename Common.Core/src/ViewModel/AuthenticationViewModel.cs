/*
 * Drives the sign-in screen. It holds the login, password and remember-me state bound by the page,
 * exposes commands for password, QR and OAuth2 sign-in, and computes grid sizes that show or
 * collapse each alternative method from the application's flags. Every sign-in path first calls
 * TryEstablishSecureConnect, then wraps the server call in a Busy scope, with AuthenticationStatus
 * set before and after. Password sign-in goes through LoginHelper and reads success back from
 * Settings.IsAutenticated, while QR and OAuth2 hand a token to altAuthenticate, which writes the
 * returned ticket and user data into Settings. Orientation, keyboard and logo changes all feed
 * toggleLogo, which resizes the logo row.
 */
using Xamarin.Forms;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Acr.UserDialogs;
using Common.Core.Properties;
using System.Threading.Tasks;
using Common.Core.WebService;
using System.Linq;
using Common.EUSign;
using System;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using System.Text;
using System.Net.Http;
using System.Collections.Generic;
using Plugin.FilePicker.Abstractions;
using Plugin.FilePicker;
using Common.Core.Repository;

namespace Common.Core.ViewModel
{
	public class AuthenticationViewModel : UrlSettingsViewModel
	{
		/// <summary>
		/// Widget id whose URL RecoverPassword builds and opens.
		/// </summary>
		const string _recoveryWidgetId = "LOGIN_REQUESTRECOVERPASSWORD";
		/// <summary>
		/// Height of the logo row when the logo is shown; toggleLogo uses 0 when it is hidden or
		/// empty.
		/// </summary>
		const int _logoHeight = 120;

		#region Command fields

		Command _authenticate;
		Command _authenticateQr;
		Command _forgotPassword;

		#endregion

		#region Public properties

		#region Commands

		public Command Authenticate
		{
			// Created on first access and cached, so bindings always get the same instance;
			// CanExecute reads IsNotBusy.
			get { return _authenticate ?? (_authenticate = new Command(async () => await AttemptToAuthenticate(), () => IsNotBusy)); }
		}

		public Command AuthenticateQr
		{
			get { return _authenticateQr ?? (_authenticateQr = new Command(LoginByQr, () => IsNotBusy)); }
		}

		public Command ForgotPassword
		{
			get { return _forgotPassword ?? (_forgotPassword = new Command(RecoverPassword, () => IsNotBusy)); }
		}

		#endregion

		public override string Url
		{
			get { return base.Url; }
			set
			{
				base.Url = value;
				// After the base stores the URL, credentials saved for that service are copied
				// into the fields; when no account matches, the fields keep their current values.
				trySetAccount(value);
			}
		}

		string _userLogin = string.Empty;
		public string UserLogin
		{
			get { return _userLogin; }
			set { SetPropertyChanged(ref _userLogin, value); }
		}

		bool _isRememberUser;
		public bool IsRememberUser
		{
			get { return _isRememberUser; }
			set
			{
				SetPropertyChanged(ref _isRememberUser, value);
				// Written to Settings as well as kept in the field; the constructor loads it from
				// Settings through this setter, so that value is written back unchanged.
				Settings.RememberMe = value;
			}
		}

		string _password = string.Empty;
		public string Password
		{
			get { return _password; }
			set { SetPropertyChanged(ref _password, value); }
		}

		Color _authButtonColor;
		public Color AuthButtonColor
		{
			get { return _authButtonColor; }
			set { SetPropertyChanged(ref _authButtonColor, value); }
		}

		string _authenticationStatus;
		public string AuthenticationStatus
		{
			get { return _authenticationStatus; }
			set { SetPropertyChanged(ref _authenticationStatus, value); }
		}

		DeviceOrientation _orientation;
		public DeviceOrientation Orientation
		{
			get { return _orientation; }
			set
			{
				SetPropertyChanged(ref _orientation, value);
				// Each change of orientation, keyboard visibility or logo recomputes the logo row
				// height and the vertical alignment.
				toggleLogo();
			}
		}

		bool _isKeyboardVisible;
		public bool IsKeyboardVisible
		{
			get { return _isKeyboardVisible; }
			set
			{
				SetPropertyChanged(ref _isKeyboardVisible, value);
				toggleLogo();
			}
		}

		LayoutOptions _verticalAlignment = LayoutOptions.Center;
		public LayoutOptions VerticalAlignment
		{
			get { return _verticalAlignment; }
			set
			{
				SetPropertyChanged(ref _verticalAlignment, value);
			}
		}

		string _logoImage;
		public string LogoImage
		{
			get { return _logoImage; }
			set
			{
				SetPropertyChanged(ref _logoImage, value);
				toggleLogo();

			}
		}

		GridLength _logoImageHeight;
		public GridLength LogoImageHeight
		{
			get { return _logoImageHeight; }
			set { SetPropertyChanged(ref _logoImageHeight, value); }
		}

		public bool ForgotPasswordVisible => ApplicationBase.Current.AllowForgotPassword;

		public GridLength ForgotPasswordHeight
		{
			get
			{
				// When recovery is off, a fixed 15-unit row takes the place of the auto-sized row
				// that holds the link.
				if (!ApplicationBase.Current.AllowForgotPassword)
					return new GridLength(15, GridUnitType.Absolute);

				return new GridLength(1, GridUnitType.Auto);
			}
		}

		public bool AlternativeAuthVisible
		{
			get
			{
				// Hidden while busy, or when none of SMS, e-mail or QR sign-in is allowed; the
				// Google, Facebook and signature flags are not part of this check.
				return !IsBusy && (ApplicationBase.Current.AllowSmsAuth
						   || ApplicationBase.Current.AllowEmailAuth
						   || ApplicationBase.Current.AllowQrAuth);
			}
		}

		public override bool IsBusy
		{
			get => base.IsBusy;
			set
			{
				base.IsBusy = value;
				// AlternativeAuthVisible depends on IsBusy, so its change is raised here for
				// bindings to refresh.
				SetPropertyChanged(nameof(AlternativeAuthVisible));
			}
		}

		public GridLength SmsAuthWidth
		{
			get
			{
				// Each width getter returns 0 to collapse a disabled method's column and one star
				// otherwise, so the enabled buttons share the row equally; with only SMS and QR
				// allowed, for example, each takes half.
				if (!ApplicationBase.Current.AllowSmsAuth)
					return new GridLength(0, GridUnitType.Absolute);

				return new GridLength(1, GridUnitType.Star);
			}
		}

		public GridLength EmailAuthWidth
		{
			get
			{
				if (!ApplicationBase.Current.AllowEmailAuth)
					return new GridLength(0, GridUnitType.Absolute);

				return new GridLength(1, GridUnitType.Star);
			}
		}

		public GridLength GoogleAuthWidth
		{
			get
			{
				// Google, like signature sign-in, is also collapsed on UWP whatever its flag says.
				if (!ApplicationBase.Current.AllowGoogleAuth || Device.RuntimePlatform == Device.UWP)
					return new GridLength(0, GridUnitType.Absolute);

				return new GridLength(1, GridUnitType.Star);
			}
		}

		public GridLength FacebookAuthWidth
		{
			get
			{
				if (!ApplicationBase.Current.AllowFacebookAuth)
					return new GridLength(0, GridUnitType.Absolute);

				return new GridLength(1, GridUnitType.Star);
			}
		}

		public GridLength QrAuthWidth
		{
			get
			{
				if (!ApplicationBase.Current.AllowQrAuth)
					return new GridLength(0, GridUnitType.Absolute);

				return new GridLength(1, GridUnitType.Star);
			}
		}

		public GridLength SignatureAuthWidth
		{
			get
			{
				if (!ApplicationBase.Current.AllowSignatureAuth || Device.RuntimePlatform == Device.UWP)
					return new GridLength(0, GridUnitType.Absolute);

				return new GridLength(1, GridUnitType.Star);
			}
		}

		bool _isAccountAdding;
		public bool IsAccountAdding
		{
			get => _isAccountAdding;
			set => SetPropertyChanged(ref _isAccountAdding, value);
		}

		#endregion

		public AuthenticationViewModel()
		{
			Title = Resources.Enter;

			AuthButtonColor = ApplicationBase.Current.MainAppColor;

			// Setting LogoImage to empty in the next step triggers toggleLogo, which starts the
			// page with a 0-height logo row.
			IsRememberUser = Settings.RememberMe;

			LogoImage = string.Empty;
		}

		/// <summary>
		/// Silent sign-in through LoginHelper. When it returns a remembered password, the login and
		/// password fields are filled from it. The helper's LoginInfo, which may be null, is
		/// returned as is.
		/// </summary>
		public async Task<LoginInfo> TryLoginFromCurrentSessionOrSecureStorage()
		{
			AuthenticationStatus = Resources.SigningIn;

			LoginInfo info;
			using (new Busy(this))
			{
				info = await LoginHelper.TryLoginFromCurrentSessionOrSecureStorage();
				if (info?.MemoryPassword != null)
				{
					UserLogin = info.MemoryPassword.Login;
					Password = info.MemoryPassword.Password;
				}
			}

			AuthenticationStatus = string.Empty;

			return info;
		}

		/// <summary>
		/// Попытка входа в аккаунт с помощью введеных данных
		/// </summary>
		/// <returns><c>true</c>, если авторизация прошла успешно, <c>false</c> иначе</returns>
		public virtual async Task<bool> AttemptToAuthenticate()
		{
			// Checks run in order: empty fields, then network reachability, then the secure
			// channel. The first two show an error, and the channel failure returns without a
			// dialog; each failure returns false before any login request is sent.
			if (string.IsNullOrWhiteSpace(UserLogin) || string.IsNullOrWhiteSpace(Password))
			{
				UserDialogs.Instance.ShowError(Resources.EnterLoginAndPassword);
				return false;
			}

			if (!ApplicationBase.IsNetworkReachable)
			{
				UserDialogs.Instance.ShowError(Resources.ConnectionErrorLongText);
				return false;
			}

			if (!await TryEstablishSecureConnect())
				return false;

			AuthenticationStatus = Resources.SigningIn;

			using (new Busy(this))
			{
				var info = await LoginHelper.Login(UserLogin, Password, IsRememberUser, Url);

				// Only a failed result that carries a reason is toasted; a null result, or a
				// failure without a reason, shows nothing here.
				if (info != null && !info.Success && !string.IsNullOrEmpty(info?.FailReason))
					UserDialogs.Instance.Toast(info.FailReason);
			}

			AuthenticationStatus = Resources.Done;

			// Success is read from Settings, not from info. While an extra account is being added,
			// the user stays on this page and only the result is returned.
			var success = Settings.IsAutenticated;
			if (success && !IsAccountAdding)
				ApplicationBase.Current.GotoMainPage();
			return success;
		}

		void trySetAccount(string url)
		{
			if (string.IsNullOrEmpty(Url))
				return;

			// Saved credentials are looked up by service URL; with no match the method returns
			// without touching the fields.
			WebService.Account account = Settings.Utility.FindAccountForService(url);
			if (account == null)
				return;

			UserLogin = account.Login;
			Password = account.Password;
		}

		#region Non-login authentication

		public async void LoginByQr()
		{
			if (!await TryEstablishSecureConnect())
				return;

			// ReScan is cleared while the scan request is sent and restored right after Send
			// returns, not when the scan result arrives.
			bool reScan = Settings.ReScan;
			Settings.ReScan = false;

			// Subscribers to ScanBarcode receive this callback. An empty scan result is ignored,
			// and any other text goes to altAuthenticate with auth type 2.
			MessagingCenter.Send(ApplicationBase.Current, "ScanBarcode", new Action<string>(result =>
			{

				if (string.IsNullOrEmpty(result))
				{
					return;
				}

				altAuthenticate(result, 2);
			}));

			Settings.ReScan = reScan;
		}

		public async void LoginByOAuth2(int authType)
		{
			if (!await TryEstablishSecureConnect())
				return;

			// An authType of 3 selects the Google authenticator; any other value selects Facebook.
			OAuth2Authenticator authenticator = authType == 3 ? createGoogleAuthenticator() : createFacebookAuthenticator();

			authenticator.Completed += (s, ea) =>
			{
				string token = string.Empty;

				if (ea.Account != null && ea.Account.Properties != null)
				{
					// Only the access_token property is read; without an account or properties the
					// token stays empty and no sign-in follows.
					token = ea.Account.Properties["access_token"];
				}

				// The stored authenticator is cleared on completion whether or not a token came
				// back.
				AuthenticationState.Authenticator = null;

				if (!string.IsNullOrEmpty(token))
				{
					altAuthenticate(token, authType);
				}
			};

			authenticator.Error += (s, ea) =>
			{
				var sb = new StringBuilder();
				sb.Append("Error = ").AppendLine($"{ea.Message}");

				ApplicationBase.Current.ShowToast(sb.ToString());
			};

			// Stored before the presenter starts and cleared again in Completed; the Error handler
			// only shows a toast and does not clear it.
			AuthenticationState.Authenticator = authenticator;

			new OAuthLoginPresenter().Login(authenticator);
		}

		OAuth2Authenticator createGoogleAuthenticator()
		{
			// On UWP the redirect URI uses the application id as its scheme; other platforms use
			// the native UI with a fixed redirect.
			if (Device.RuntimePlatform == Device.UWP)
			{
				var windowsAuthenticator = new OAuth2Authenticator(
					clientId: "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com",
					clientSecret: null, // NOTE: DO NOT use client secret for a UWP app
					scope: "https://www.googleapis.com/auth/userinfo.email",
					authorizeUrl: new Uri("https://accounts.google.com/o/oauth2/auth"),
					redirectUrl: new Uri($"{ApplicationBase.Current.AppId}:/oauth2redirect"),
					accessTokenUrl: new Uri("https://accounts.google.com/o/oauth2/token"));

				windowsAuthenticator.AllowCancel = true;

				return windowsAuthenticator;
			}
			else
			{
				// Create an instance of the OAuth authenticator
				var authenticator = new OAuth2Authenticator(
					clientId: "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com",
					clientSecret: null, // NOTE: DO NOT use client secret for a mobile app
					scope: "https://www.googleapis.com/auth/userinfo.email",
					authorizeUrl: new Uri("https://accounts.google.com/o/oauth2/auth"),
					redirectUrl: new Uri("com.googleusercontent.apps.YOUR-GOOGLE-CLIENT-ID:/oauth2redirect"),
					accessTokenUrl: new Uri("https://accounts.google.com/o/oauth2/token"),
					getUsernameAsync: null,
					isUsingNativeUI: true);

				authenticator.AllowCancel = true;

				return authenticator;
			}
		}

		OAuth2Authenticator createFacebookAuthenticator()
		{
			// Create an instance of the OAuth authenticator
			var authenticator = new OAuth2Authenticator(
				clientId: "YOUR_FACEBOOK_APP_ID",
				scope: "email",
				authorizeUrl: new Uri("https://m.facebook.com/dialog/oauth/"),
				redirectUrl: new Uri("https://m.company.example"),
				getUsernameAsync: null,
				isUsingNativeUI: false);

			authenticator.AllowCancel = true;

			return authenticator;
		}

		/// <summary>
		/// Sends the token or scanned text with its auth type to the server. A null result ends
		/// quietly. On SUCCESS the ticket and the upper-cased login are saved, USERNAME and USERID
		/// only when present, AuthenticationComplete is broadcast and the main page opens. A
		/// non-empty MESSAGE is toasted afterwards in both cases.
		/// </summary>
		async void altAuthenticate(string id, int authType)
		{
			AuthenticationStatus = Resources.SigningIn;

			Dictionary<string, object> result;

			using (new Busy(this))
			{
				result = await AltLoginRepository.LoginAlternative(id, authType);
			}

			AuthenticationStatus = Resources.Done;

			if (result == null)
				return;
			if ((bool)result["SUCCESS"])
			{
				Settings.Ticket = (string)result["TICKET"];
				Settings.UserLogin = ((string)result["LOGIN"]).ToUpper();
				if (result.ContainsKey("USERNAME"))
					Settings.UserName = (string)result["USERNAME"];
				if (result.ContainsKey("USERID"))
					Settings.UserId = (string)result["USERID"];

				MessagingCenter.Send(ApplicationBase.Current, "AuthenticationComplete");
				ApplicationBase.Current.GotoMainPage();
			}

			var message = (string)result["MESSAGE"];

			if (!string.IsNullOrEmpty(message))
				ApplicationBase.Current.ShowToast(message);
		}

		public async void RecoverPassword()
		{
			// The server is asked first; a missing or false ALLOWED entry shows a toast and stops
			// before any URL is built.
			var fields = await AltLoginRepository.CheckPasswordRecovery();
			if(!fields.ContainsKey("ALLOWED") || !(bool)fields["ALLOWED"])
			{
				ApplicationBase.Current.ShowToast(Resources.PasswordRecoveryForbidden);
				return;
			}

			const string widgetId = _recoveryWidgetId;
			var parameters = new Dictionary<string, string> { { "login", string.Empty } };
			// The recovery widget URL is built with an empty login parameter and handed to
			// Device.OpenUri.
			var url = widgetId.GetWidgetUrl(parameters);

			Device.OpenUri(new Uri(url));
		}

		#endregion

		void toggleLogo()
		{
			bool hide;

			// On phones the logo hides in landscape or while the keyboard is up, and on tablets
			// only when both hold. Other idioms never hide it. For example, a tablet in landscape
			// without the keyboard gives hide = false, so the row is 120 high and centred.
			switch (Device.Idiom)
			{
				case TargetIdiom.Phone:
					hide = Orientation == DeviceOrientation.Landscape || IsKeyboardVisible;
					break;

				case TargetIdiom.Tablet:
					hide = Orientation == DeviceOrientation.Landscape && IsKeyboardVisible;
					break;

				default:
					hide = false;
					break;
			}

			// An empty LogoImage forces height 0 even when hide is false; a hidden logo also
			// switches alignment to Fill.
			LogoImageHeight = (string.IsNullOrEmpty(LogoImage)) || hide ? new GridLength(0, GridUnitType.Absolute) : new GridLength(_logoHeight, GridUnitType.Absolute);
			VerticalAlignment = hide ? LayoutOptions.Fill : LayoutOptions.Center;
		}

		public async Task<bool> TryEstablishSecureConnect()
		{
			// Returns true at once when secure connection is off or the secure client already
			// runs. Otherwise it opens a channel to Settings.Url and treats a null or empty
			// connection id as failure.
			if (!Settings.IsSecureConnection || SignatureManager.IsSecureClientRunning())
				return true;

			AuthenticationStatus = Resources.EstablishingSecureConnection;

			string connectionId;

			using (new Busy(this))
			{
				connectionId = await ConnectionHelper.EstablishSecureConnection(Settings.Url);
			}

			AuthenticationStatus = string.Empty;

			return !string.IsNullOrEmpty(connectionId);
		}
	}
}
