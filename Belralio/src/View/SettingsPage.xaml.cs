/*
 * Fills the language picker from the view model, preselects the option mapped from the current
 * culture, and then passes later picks to the view model with a reload-app toast.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Belralio.Resources;
using Common.Core.Helpers;

namespace Belralio.View
{
	public partial class SettingsPage : SettingsPageXaml
	{
		#region Consturctors
		public SettingsPage()
		{
			InitializeComponent();

			loadLanguageOptions();

			var languageOption = ViewModel.LanguageDictionary[Common.Core.Helpers.Settings.Culture];
			LanguagePicker.SelectedIndex = ViewModel.LanguageOptions.IndexOf(languageOption);

			// Subscribed after the initial selection, so setting it above does not switch language
			// or show the toast.
			LanguagePicker.SelectedIndexChanged += (sender, arguments) => 
			{
				ViewModel.SelectNewLanguage(LanguagePicker.SelectedIndex);
				UserDialogs.Instance.Toast(BelralioResources.NeedReloadApp);
			};
		}
		#endregion

		#region Methods
		private void loadLanguageOptions()
		{
			ViewModel.LoadLanguageOptions();

			foreach (var option in ViewModel.LanguageOptions)
				LanguagePicker.Items.Add(option);
		}
		#endregion
	}

	public class SettingsPageXaml : BelralioContentPageBase<ViewModel.SettingsViewModel>
	{
	}
}
