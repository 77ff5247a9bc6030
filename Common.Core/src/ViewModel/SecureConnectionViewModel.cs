/*
 * Creates or edits a web-service entry that is reached through a secure gateway, reusing the
 * certification-center and key handling of SignatureLoginViewModel. For an existing entry,
 * FillData copies its values in and clears IsNew. Connect then validates the input and opens the
 * gateway connection through SignatureManager.SecurityConnect. It rewrites the service address to
 * a localhost URL on the returned local port, checks that URL and saves it. A new entry is
 * announced with the "UrlAdded" message and an edited one is written back through Settings.Urls;
 * both cases end by sending "UrlChanged".
 */
using System.Threading.Tasks;
using System;
using Xamarin.Forms;
using Common.Core.Helpers;
using Common.Core.Tools;
using Acr.UserDialogs;
using Common.Core.Properties;
using System.Linq;
using Common.EUSign;
using Common.EUSign.Model;
using PCLStorage;

namespace Common.Core.ViewModel
{
	public class SecureConnectionViewModel : SignatureLoginViewModel
	{
		public SecureConnectionViewModel ()
		{
		}

		bool _isNew = true;

		public bool IsNew
		{
			get
			{
				return this._isNew;
			}
			set { SetPropertyChanged (ref this._isNew, value); }
		}

		string _gatewayAddress;

		public string GatewayAddress
		{
			get
			{
				return this._gatewayAddress;
			}
			set { SetPropertyChanged (ref this._gatewayAddress, value); }
		}

		string _gatewayPort;

		public string GatewayPort
		{
			get
			{
				return this._gatewayPort;
			}
			set { SetPropertyChanged (ref this._gatewayPort, value); }
		}

		string _webServiceUrl;

		public string WebServiceUrl
		{
			get
			{
				return this._webServiceUrl;
			}
			set { SetPropertyChanged (ref this._webServiceUrl, value); }
		}

		UrlSettingsViewModel.WebServiceURLViewModel _webServiceVM;

		public void FillData (UrlSettingsViewModel.WebServiceURLViewModel webServiceVM)
		{
			IsNew = false;
			_webServiceVM = webServiceVM;
			Title = webServiceVM.Title;
			GatewayAddress = webServiceVM.GatewayAddress;
			GatewayPort = webServiceVM.GatewayPort.ToString ();
			WebServiceUrl = webServiceVM.WebServiceUrl;
			UseHardwareKey = webServiceVM.UseHardwareKey;
			CertificationCenter = webServiceVM.CertificationCenter;
			if (UseHardwareKey)
			{
				KeyName = webServiceVM.HardwareKey.Name;
				Key = webServiceVM.HardwareKey;
			}
			else
			{
				KeyName = webServiceVM.FileKeyName;
				Password = webServiceVM.FileKeyName;
			}
			// UseSavedKey is set last because assigning KeyName resets it to false and clears
			// Password.
			UseSavedKey = true;
		}

		public async Task<bool> Connect ()
		{
			// With a saved key the file is not read again. Otherwise, on iOS, the chosen file is
			// loaded into Key before validation, because validation checks Key.
			if (!UseSavedKey && Xamarin.Forms.Device.RuntimePlatform == Device.iOS && KeyFile != null)
			{
				if (!await InitKeyForiOS ())
				{
					ApplicationBase.Current.ShowToast (Resources.ErrorWhileKeyOpening);
					return false;
				}
			}

			var error = ValidateInputData ();
			if (!string.IsNullOrEmpty (error))
			{
				ApplicationBase.Current.ShowToast (error + " " + Resources.NotSpecifiedLower);
				return false;
			}

			// Validation only checks that the port is not blank, so the text is parsed here, before
			// the loading dialog is shown.
			int gatewayPort;
			if (!int.TryParse (GatewayPort, out gatewayPort))
			{
				ApplicationBase.Current.ShowToast (Resources.SecureGatewayPort + " " + Resources.NotSpecifiedLower);
				return false;
			}
			var loading = UserDialogs.Instance.Loading (Resources.EstablishingSecureConnection);
			// A saved key is passed by name and a newly chosen one as the Key object. The loading
			// dialog is handed to the call and hidden once it returns.
			var connection = UseSavedKey ? await SignatureManager.SecurityConnect (KeyName, CertificationCenter, Title, GatewayAddress, gatewayPort, loading) :
				await SignatureManager.SecurityConnect (Key, CertificationCenter, Title, GatewayAddress, gatewayPort, loading, true);

			loading.Hide ();

			if (!connection.Success)
			{
				UserDialogs.Instance.Alert (connection.Error);
				return false;
			}

			string path = string.Empty;
			if (!string.IsNullOrEmpty (WebServiceUrl))
			{
				var uriBuilder = new UriBuilder (WebServiceUrl);
				path = uriBuilder.Path + uriBuilder.Query;
			}

			var webServiceUrls = Settings.Urls;
			// When editing, the matching element of the Settings.Urls list is changed in place, so
			// writing the list back saves the edit. If nothing matches, or the entry is new, a
			// fresh object is filled instead.
			var webServiceVM = _webServiceVM != null ? webServiceUrls.FirstOrDefault (u => u.FullWebServiceUrl == _webServiceVM.FullWebServiceUrl) ?? new UrlSettingsViewModel.WebServiceURLViewModel () :
				new UrlSettingsViewModel.WebServiceURLViewModel ();

			webServiceVM.IsSecure = true;
			webServiceVM.Title = Title;
			webServiceVM.GatewayAddress = GatewayAddress;
			webServiceVM.GatewayPort = gatewayPort;
			webServiceVM.FullWebServiceUrl = string.Format ("http://localhost:{0}{1}", connection.LocalPort, path);
			webServiceVM.LocalPort = connection.LocalPort;
			webServiceVM.WebServiceUrl = WebServiceUrl;
			webServiceVM.UseHardwareKey = UseHardwareKey;
			webServiceVM.CertificationCenter = CertificationCenter;
			if (UseHardwareKey)
			{
				// The cast requires Key to be a HardwareKey whenever UseHardwareKey is true;
				// otherwise it throws InvalidCastException.
				webServiceVM.HardwareKey = (HardwareKey)Key;
			}
			else
			{
				webServiceVM.FileKeyName = KeyName;
			}

			// An empty result makes Connect return false without showing anything here.
			var url = await ConnectionHelper.CheckConnection (webServiceVM.FullWebServiceUrl, true);
			if (string.IsNullOrEmpty (url))
			{
				return false;
			}
			Settings.Url = url;
			webServiceVM.FullWebServiceUrl = url;
			UserDialogs.Instance.Toast (Resources.SuccessfullyConnected);
			if (IsNew)
			{
				MessagingCenter.Send (ApplicationBase.Current, "UrlAdded", webServiceVM);
			}
			else
			{
				Settings.Urls = webServiceUrls;
			}	
			webServiceVM.IsCurrent = true;
			MessagingCenter.Send (ApplicationBase.Current, "UrlChanged", webServiceVM);
			return true;
		}

		/// <summary>
		/// The gateway fields are checked before the base checks, so the first missing field in
		/// that order is the one reported.
		/// </summary>
		protected override string ValidateInputData ()
		{
			if (string.IsNullOrWhiteSpace (GatewayAddress))
			{
				return Resources.SecureGateway;
			}

			if (string.IsNullOrWhiteSpace (GatewayPort))
			{
				return Resources.SecureGatewayPort;
			}
			return base.ValidateInputData ();
		}
	}
}
