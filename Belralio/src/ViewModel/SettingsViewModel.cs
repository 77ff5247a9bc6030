using System.Collections.Generic;
using System.Linq;
using Belralio.Resources;
using Common.Core.Interfaces;
using Common.Core.ViewModel;
using Plugin.Settings;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    /// <summary>
    /// Local settings: notifications and their sound, the language (culture name to shown name,
    /// keyed like Common.Core Settings.Culture), tips and the version shown.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        const string ReceiveNotificationsKey = "receive_notifications";
        const string ShowTipsKey = "show_tips";

        public Dictionary<string, string> LanguageDictionary { get; }

        public List<string> LanguageOptions { get; set; }

        public bool ReceiveNotifications
        {
            get => CrossSettings.Current.GetValueOrDefault(ReceiveNotificationsKey, true);
            set => CrossSettings.Current.AddOrUpdateValue(ReceiveNotificationsKey, value);
        }

        /// <summary>
        /// Switching notifications off is allowed only when the server allows "do not disturb".
        /// </summary>
        public bool ReceiveNotificationsEnabled => Settings.Properties?.AllowNotDisturb ?? false;

        public bool Sound
        {
            get => Common.Core.Helpers.Settings.SignalAboutNotifications;
            set => Common.Core.Helpers.Settings.SignalAboutNotifications = value;
        }

        public bool ShowTips
        {
            get => CrossSettings.Current.GetValueOrDefault(ShowTipsKey, true);
            set => CrossSettings.Current.AddOrUpdateValue(ShowTipsKey, value);
        }

        public string VersionText { get; }

        public SettingsViewModel()
        {
            Title = BelralioResources.Settings;
            LanguageDictionary = new Dictionary<string, string>
            {
                { "ru-RU", BelralioResources.Russian },
                { "uk-UA", BelralioResources.Ukrainian },
                { "en-US", BelralioResources.English }
            };
            LanguageOptions = new List<string>();
            VersionText = $"{BelralioResources.Version} {DependencyService.Get<IVersionProvider>()?.VersionName}";
        }

        public void LoadLanguageOptions()
        {
            LanguageOptions = LanguageDictionary.Values.ToList();
        }

        /// <summary>
        /// Stores the culture at the index of LanguageOptions; it applies after a restart.
        /// </summary>
        public void SelectNewLanguage(int languageIndex)
        {
            Common.Core.Helpers.Settings.Culture = LanguageDictionary.ElementAt(languageIndex).Key;
        }
    }
}
