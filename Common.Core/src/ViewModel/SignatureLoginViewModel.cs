/*
 * Signs a user in with a digital-signature key. The constructor loads the certification centers
 * and lists the first name of each one for selection. The user then picks a center, a key file or
 * hardware key, and a password. The SignIn command runs signIn under a loading dialog: it loads
 * the key file on iOS, validates, fetches a GUID, signs it, sends the GUID and signature to
 * LoginAlternative, stores the returned identity in Settings and raises SignedIn on success.
 * Setting KeyFile or KeyName clears UseSavedKey and Password, so code that restores saved values
 * must set those after the key name.
 */
using Xamarin.Forms;
using System;
using Common.EUSign;
using Common.EUSign.Model;
using PCLStorage;
using System.Collections.Generic;
using System.IO;
using Common.Core.Helpers;
using Common.Core.Repository;
using Common.Core.Properties;
using Common.Core.Tools;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Common.Core.ViewModel
{
	public class SignatureLoginViewModel : BaseViewModel
	{
		public SignatureLoginViewModel ()
		{
			 KCCs = SignatureManager.GetKCCs ();
			 KCCsNames = new List<string> ();
			foreach (var center in KCCs)
			{
				KCCsNames.Add (center.Names [0]);
			}
		}

		Command _signIn;

		public Command SignIn
		{
			get
			{
				return _signIn ?? (_signIn = new Command (async () => {
					await signIn ().ExecuteWithLoading (Resources.SigningIn);
				}));
			}
		}

		public event EventHandler<EventArgs> SignedIn;

		/// <summary>
		/// The height is one star on Android and zero elsewhere, which hides the hardware-key row
		/// on other platforms.
		/// </summary>
		public Xamarin.Forms.GridLength HardwareKeyHeight
		{
			get
			{
				return Device.RuntimePlatform == Device.Android
					? new Xamarin.Forms.GridLength (1, GridUnitType.Star)
					: new Xamarin.Forms.GridLength (0);
			}
		}

		bool _useHardwareKey;

		public bool UseHardwareKey
		{
			get
			{
				return this._useHardwareKey;
			}
			set { SetPropertyChanged (ref this._useHardwareKey, value); }
		}

		KCC _certificationCenter;

		public KCC CertificationCenter
		{
			get
			{
				return this._certificationCenter;
			}
			set { SetPropertyChanged (ref this._certificationCenter, value); }
		}

		List<KCC> _kccs;

		public List<KCC> KCCs
		{
			get
			{
				return this._kccs;
			}
			set { SetPropertyChanged (ref this._kccs, value); }
		}

		List<string> _kccsNames;

		public List<string> KCCsNames
		{
			get
			{
				return this._kccsNames;
			}
			set { SetPropertyChanged (ref this._kccsNames, value); }
		}

		/// <summary>
		/// Matches by the first name only. It returns 0 both for the first center and when no
		/// center matches, and CertificationCenter must be non-null.
		/// </summary>
		public int GetCurrentCenterIndex ()
		{
			for (int i = 0; i < KCCs.Count; i++)
			{
				if (CertificationCenter.Names [0] == KCCs [i].Names [0])
				{
					return i;
				}
			}
			return 0;
		}

		KeyBase _key;

		public KeyBase Key
		{
			get
			{
				return this._key;
			}
			set { SetPropertyChanged (ref this._key, value); }
		}

		protected async Task<bool> InitKeyForiOS ()
		{
			byte[] data;
			// Reads the whole key file into memory and wraps it as a PrivateKey named after the
			// file.
			using (var stream = await KeyFile.OpenAsync (PCLStorage.FileAccess.Read))
			using (MemoryStream memStream = new MemoryStream ())
			{
				stream.CopyTo (memStream);
				data = memStream.ToArray ();
			}

			if (data == null)
			{
				return false;
			}

			Key = new PrivateKey { KeyData = data, Name = KeyFile.Name };
			return true;
		}

		IFile _keyFile;

		public IFile KeyFile
		{
			get
			{
				return this._keyFile;
			}
			set
			{
				SetPropertyChanged (ref this._keyFile, value);
				// Assigning KeyName here also runs that setter's side effects. Value must not be
				// null.
				KeyName = value.Name;
			}
		}

		/// <summary>
		/// The field initializer bypasses the setter, so this initial caption leaves UseSavedKey
		/// and Password untouched.
		/// </summary>
		string _keyName = Resources.Key + " " + Resources.NotSpecifiedLower;

		public string KeyName
		{
			get
			{
				return this._keyName;
			}
			set
			{
				SetPropertyChanged (ref this._keyName, value);
				UseSavedKey = false;
				Password = string.Empty;
			}
		}

		List<IFile> _keysFiles;

		public List<IFile> KeysFiles
		{
			get
			{
				return this._keysFiles;
			}
			set
			{
				SetPropertyChanged (ref this._keysFiles, value);
				// KeysNames is rebuilt in the same order as the files, so an index in one list
				// selects the same key in the other.
				KeysNames = new List<string> ();
				foreach (var file in value)
				{
					KeysNames.Add (file.Name);
				}
			}
		}

		List<string> _keysNames;

		public List<string> KeysNames
		{
			get
			{
				return this._keysNames;
			}
			set { SetPropertyChanged (ref this._keysNames, value); }
		}

		string _password;

		public string Password
		{
			get
			{
				return this._password;
			}
			set { SetPropertyChanged (ref this._password, value); }
		}

		bool _useSavedKey;

		public bool UseSavedKey
		{
			get
			{
				return this._useSavedKey;
			}
			// Only this class and its subclasses change it: the KeyName setter clears it and
			// SecureConnectionViewModel.FillData sets it.
			protected set { SetPropertyChanged (ref this._useSavedKey, value); }
		}

		async Task signIn ()
		{
			if (Device.RuntimePlatform == Device.iOS && KeyFile != null)
			{
				if (!await InitKeyForiOS ())
				{
					ApplicationBase.Current.ShowToast (Resources.ErrorWhileKeyOpening);
					return;
				}
			}

			var error = ValidateInputData ();
			if (!string.IsNullOrEmpty (error))
			{
				ApplicationBase.Current.ShowToast (error + " " + Resources.NotSpecifiedLower);
				return;
			}

			var ticketData = await AltLoginRepository.GetAuthDataForSign ();
			// A missing or empty GUID stops sign-in before anything is signed.
			var guid = ticketData.ContainsKey ("GUID") ? (string)ticketData ["GUID"] : string.Empty;
			if (string.IsNullOrEmpty (guid))
			{
				ApplicationBase.Current.ShowToast (Resources.NoDataForSign);
				return;
			}

			// What gets signed is the UTF-8 bytes of the result of guid.ToBase64(), not the raw
			// GUID. The plain GUID and the signature are then sent together.
			var signature = await SignatureManager.SignOnce (System.Text.Encoding.UTF8.GetBytes (guid.ToBase64 ()), Key, Password, CertificationCenter);
			if (!signature.Success)
			{
				ApplicationBase.Current.ShowToast (signature.Error);
				return;
			}

			var sendData = new Dictionary<string, string> ();
			sendData.Add ("GUID", guid);
			sendData.Add ("SIGN", signature.Signature);
			var response = await AltLoginRepository.LoginAlternative (JsonConvert.SerializeObject (sendData), 5);
			var success = (bool)response ["SUCCESS"];
			if (success)
			{
				Settings.Ticket = (string)response ["TICKET"];
				Settings.UserLogin = ((string)response ["LOGIN"]).ToUpper ();
				Settings.UserName = (string)response ["USERNAME"];
				Settings.UserId = (string)response ["USERID"];
				// SignedIn is raised only after Settings hold the new ticket and user data.
				if (SignedIn != null)
				{
					SignedIn (this, new EventArgs ());
				}
			}

			var message = (string)response ["MESSAGE"];
			if (!string.IsNullOrEmpty (message))
			{
				ApplicationBase.Current.ShowToast (message);
			}
		}

		/// <summary>
		/// Returns the caption of the first missing item, or null when the input is complete. With
		/// a saved key, Key may be null.
		/// </summary>
		protected virtual string ValidateInputData ()
		{
			if (CertificationCenter == null)
			{
				return Resources.Certificate;
			}

			if (!UseSavedKey && Key == null)
			{
				return Resources.Key;
			}

			return null;
		}
	}
}
