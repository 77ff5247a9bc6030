/*
 * Drives a two-step sign-in with a temporary password sent by SMS or e-mail. The Send command
 * calls SendTempPass, which checks Id, requests a password and keeps the returned ticket, login,
 * user name and user id in fields. The SignIn command then calls CheckTempPass, which submits
 * Password with that ticket. On success it copies the kept values into Settings and broadcasts
 * "AuthenticatedByTempPass". SignIn therefore depends on an earlier successful Send. IsSms
 * switches the placeholder, keyboard and caption texts between phone mode and e-mail mode.
 */
using Acr.UserDialogs;
using Common.Core.Properties;
using Common.EUSign.Model;
using System;
using Xamarin.Forms;
using Common.Core.Tools;
using Common.Core.Helpers;
using Newtonsoft.Json;
using Common.Core.Repository;

namespace Common.Core.ViewModel
{
	public class AltLoginViewModel : BaseViewModel
	{
		public AltLoginViewModel ()
		{
		}

		Command _send;

		public Command Send
		{
			get
			{
				// Each command is created on first read and then cached, so bindings always get
				// the same instance.
				return _send ?? (_send = new Command (() => {
					SendTempPass ();
				}));
			}
		}

		Command _signIn;

		public Command SignIn
		{
			get
			{
				return _signIn ?? (_signIn = new Command (() => {
					CheckTempPass ();
				}));
			}
		}

		string _ticket;

		/// <summary>
		/// The setter reads IsSms after storing the new value, so the captions match that value.
		/// Title, SendText and PasswordPlaceholder stay unset until IsSms is assigned once, because
		/// the constructor sets nothing.
		/// </summary>
		public bool IsSms
		{
			get
			{
				return this._isSms;
			}
			set
			{
				SetPropertyChanged (ref this._isSms, value);
				string typeWord;
				if (IsSms)
				{
					IdPlaceholder = Resources.PhoneNumber;
					IdKeyboard = Keyboard.Telephone;
					typeWord = Resources.Sms;
				}
				else
				{
					IdPlaceholder = Resources.Email;
					IdKeyboard = Keyboard.Email;
					typeWord = Resources.Email;
				}
				SendText = string.Join (" ", Resources.GetPassBy, typeWord);
				Title = string.Join (" ", Resources.SignInBy, typeWord);
				PasswordPlaceholder = string.Join (" ", Resources.PasswordFrom, typeWord);
			}
		}

		bool _isSms;
		string _login;
		string _userId;
		string _name;

		public string Title
		{
			get
			{
				return this._title;
			}
			set { SetPropertyChanged (ref this._title, value); }
		}

		string _title;

		public string Id
		{
			get
			{
				return this._id;
			}
			set { SetPropertyChanged (ref this._id, value); }
		}

		string _id = string.Empty;
		string _idPlaceholder = string.Empty;

		public string IdPlaceholder
		{
			get
			{
				return this._idPlaceholder;
			}
			set { SetPropertyChanged (ref this._idPlaceholder, value); }
		}

		Keyboard _idKeyboard;

		public Keyboard IdKeyboard
		{
			get
			{
				return this._idKeyboard;
			}
			set { SetPropertyChanged (ref this._idKeyboard, value); }
		}

		string _sendText;

		public string SendText
		{
			get
			{
				return this._sendText;
			}
			set { SetPropertyChanged (ref this._sendText, value); }
		}

		public Color ButtonColor
		{
			get { return ApplicationBase.Current.MainAppColor; }
		}

		bool _isSent;

		public bool IsSent
		{
			get
			{
				return this._isSent;
			}
			set { SetPropertyChanged (ref this._isSent, value); }
		}

		string _message = string.Empty;

		public string Message
		{
			get
			{
				return this._message;
			}
			set { SetPropertyChanged (ref this._message, value); }
		}

		string _password = string.Empty;

		public string Password
		{
			get
			{
				return this._password;
			}
			set { SetPropertyChanged (ref this._password, value); }
		}

		string _passwordPlaceholder = string.Empty;

		public string PasswordPlaceholder
		{
			get
			{
				return this._passwordPlaceholder;
			}
			set { SetPropertyChanged (ref this._passwordPlaceholder, value); }
		}

		public async void SendTempPass ()
		{
			// Phone formatting characters are removed first, so an entry made only of them counts
			// as empty.
			var id = Id.RemoveSymbol ('+', '-', ' ', '(', ')');
			if (string.IsNullOrEmpty (id))
			{
				ApplicationBase.Current.ShowToast ( IsSms ? Resources.EnterYourPhone : Resources.EnterYourMail);
				return;
			}
			// The e-mail check runs on the stripped text, but for an e-mail the unstripped Id is what gets sent.
			if (!IsSms && !id.IsValidEmail ())
			{
				ApplicationBase.Current.ShowToast (Resources.WrongEmail);
				return;
			}
			// The second argument is 0 in SMS mode and 1 in e-mail mode.
			var response = await AltLoginRepository.LoginAlternative (IsSms ? id : Id, IsSms ? 0 : 1).ExecuteWithLoading (Resources.PasswordSending);
			// A null response ends the attempt without a toast, unlike CheckTempPass.
			if (response == null)
			{
				return;
			}
			var success = (bool)response ["SUCCESS"];
			if (success)
			{
				_ticket = (string)response ["TICKET"];
				_login = (string)response ["LOGIN"];
				_name = (string)response ["USERNAME"];
				// USERID is optional. When it is absent, _userId keeps whatever an earlier call
				// left, or null.
				if (response.ContainsKey ("USERID"))
				{
					_userId = (string)response ["USERID"];
				}
				SendText = Resources.SendAgainQuestion;
			}
			// Message and IsSent are also updated when the request fails, so the view reflects a
			// failed request too.
			Message = (string)response ["MESSAGE"];
			IsSent = success;
		}

		public async void CheckTempPass ()
		{
			// Sends the ticket kept by the last successful SendTempPass.
			var response = await AltLoginRepository.CheckTempPasswordAlt (Password, _ticket).ExecuteWithLoading (Resources.PasswordVerification);
			if (response == null)
			{
				ApplicationBase.Current.ShowToast (Resources.VerificationError);
				return;
			}
			var success = (bool)response ["SUCCESS"];
			if (success)
			{
				Settings.Ticket = _ticket;
				// The login is stored upper-cased, as signIn in SignatureLoginViewModel also does.
				Settings.UserLogin = _login.ToUpper ();
				Settings.UserId = _userId;
				Settings.UserName = _name;
				MessagingCenter.Send (ApplicationBase.Current, "AuthenticatedByTempPass");
			}

			// The response message is shown whether or not the check succeeded.
			var message = (string)response ["MESSAGE"];
			if (!string.IsNullOrEmpty (message))
			{
				ApplicationBase.Current.ShowToast (message);
			}
		}
	}
}
