/*
 * Exposes the app's preferences as typed static properties over the CrossSettings key-value store.
 * Each getter reads the store with a default value and each setter writes straight through, so
 * nothing is cached. Lists (server addresses, temporary files, accounts) are stored as JSON
 * strings and rebuilt on every read. Changing a returned list therefore does not save it; it must
 * be assigned back. AccountStore loads, edits and stores the whole account list on each call.
 * Sign-in state comes from the ticket, and connection security from the current address entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core.ViewModel;
using Common.Core.WebService;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Common.Core.Helpers
{
    /// <summary>
    /// The app's preferences shared by every part; the parts derive their own settings from it.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// These strings are the stored identifiers; renaming one drops values saved under the old
        /// name.
        /// </summary>
        const string UrlKey = "Url";
        const string UrlsKey = "Urls";
        const string AccountsKey = "Accounts";
        const string UserLoginKey = "UserLogin";
        const string UserNameKey = "UserName";
        const string UserIdKey = "UserId";
        const string TicketKey = "Ticket";
        const string CultureKey = "Culture";
        const string RememberMeKey = "RememberMe";
        const string ReScanKey = "ReScan";
        const string CheckNetworkStatusKey = "CheckNetworkStatus";
        const string SoundOnScanKey = "SoundOnScan";
        const string QrCodeAvailableKey = "QrCodeAvailable";
        const string Barcode128AvailableKey = "Barcode128Available";
        const string BarcodeEAN13AvailableKey = "BarcodeEAN13Available";
        const string BarcodeEAN8AvailableKey = "BarcodeEAN8Available";
        const string AvailableAllBarcodeFormatsKey = "AvailableAllBarcodeFormats";
        const string SignalAboutNotificationsKey = "SignalAboutNotifications";
        const string GoogleAnalyticsUserIdKey = "GoogleAnalyticsUserId";
        const string TemporaryFilesKey = "TemporaryFiles";

        /// <summary>
        /// Protected so that derived settings classes use the same store.
        /// </summary>
        protected static ISettings AppSettings => CrossSettings.Current;

        public static string Url
        {
            get => AppSettings.GetValueOrDefault(UrlKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(UrlKey, value);
        }

        public static List<UrlSettingsViewModel.WebServiceURLViewModel> Urls
        {
            // "[]" gives an empty list when nothing is saved, and a stored JSON null is replaced
            // by a new list.
            get => JsonConvert.DeserializeObject<List<UrlSettingsViewModel.WebServiceURLViewModel>>(AppSettings.GetValueOrDefault(UrlsKey, "[]"))
                   ?? new List<UrlSettingsViewModel.WebServiceURLViewModel>();
            // The whole list is serialized again on every set.
            set => AppSettings.AddOrUpdateValue(UrlsKey, JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// The remembered accounts, one per login and server.
        /// </summary>
        public static AccountStore Utility { get; } = new AccountStore();

        /// <summary>
        /// The server's identity is its address.
        /// </summary>
        public static string ServerId => Url;

        public static string UserLogin
        {
            get => AppSettings.GetValueOrDefault(UserLoginKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(UserLoginKey, value);
        }

        public static string UserName
        {
            get => AppSettings.GetValueOrDefault(UserNameKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(UserNameKey, value);
        }

        public static string UserId
        {
            get => AppSettings.GetValueOrDefault(UserIdKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(UserIdKey, value);
        }

        public static string Ticket
        {
            get => AppSettings.GetValueOrDefault(TicketKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(TicketKey, value);
        }

        public static string Culture
        {
            // Defaults to "ru-RU" until a culture is stored.
            get => AppSettings.GetValueOrDefault(CultureKey, "ru-RU");
            set => AppSettings.AddOrUpdateValue(CultureKey, value);
        }

        /// <summary>
        /// Files the app saved for a while (downloaded labels), kept so that they can be removed later.
        /// </summary>
        public static List<string> TemporaryFiles
        {
            // Same pattern as Urls: read fresh each time, so the list must be assigned back after
            // a change.
            get => JsonConvert.DeserializeObject<List<string>>(AppSettings.GetValueOrDefault(TemporaryFilesKey, "[]")) ?? new List<string>();
            set => AppSettings.AddOrUpdateValue(TemporaryFilesKey, JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// Signed in means a non-empty ticket, so storing an empty ticket makes this false.
        /// </summary>
        public static bool IsAutenticated => !string.IsNullOrEmpty(Ticket);

        /// <summary>
        /// Deserializes Urls again and takes the first entry marked current; with no such entry the
        /// answer is false.
        /// </summary>
        public static bool IsSecureConnection => Urls.FirstOrDefault(u => u.IsCurrent)?.IsSecure ?? false;

        public static bool RememberMe
        {
            get => AppSettings.GetValueOrDefault(RememberMeKey, false);
            set => AppSettings.AddOrUpdateValue(RememberMeKey, value);
        }

        public static bool ReScan
        {
            get => AppSettings.GetValueOrDefault(ReScanKey, false);
            set => AppSettings.AddOrUpdateValue(ReScanKey, value);
        }

        public static bool CheckNetworkStatus
        {
            // CheckNetworkStatus and the flags below default to true, while RememberMe and ReScan
            // default to false.
            get => AppSettings.GetValueOrDefault(CheckNetworkStatusKey, true);
            set => AppSettings.AddOrUpdateValue(CheckNetworkStatusKey, value);
        }

        public static bool SoundOnScan
        {
            get => AppSettings.GetValueOrDefault(SoundOnScanKey, true);
            set => AppSettings.AddOrUpdateValue(SoundOnScanKey, value);
        }

        public static bool QrCodeAvailable
        {
            get => AppSettings.GetValueOrDefault(QrCodeAvailableKey, true);
            set => AppSettings.AddOrUpdateValue(QrCodeAvailableKey, value);
        }

        public static bool Barcode128Available
        {
            get => AppSettings.GetValueOrDefault(Barcode128AvailableKey, true);
            set => AppSettings.AddOrUpdateValue(Barcode128AvailableKey, value);
        }

        public static bool BarcodeEAN13Available
        {
            get => AppSettings.GetValueOrDefault(BarcodeEAN13AvailableKey, true);
            set => AppSettings.AddOrUpdateValue(BarcodeEAN13AvailableKey, value);
        }

        public static bool BarcodeEAN8Available
        {
            get => AppSettings.GetValueOrDefault(BarcodeEAN8AvailableKey, true);
            set => AppSettings.AddOrUpdateValue(BarcodeEAN8AvailableKey, value);
        }

        public static bool AvailableAllBarcodeFormats
        {
            get => AppSettings.GetValueOrDefault(AvailableAllBarcodeFormatsKey, true);
            set => AppSettings.AddOrUpdateValue(AvailableAllBarcodeFormatsKey, value);
        }

        public static bool SignalAboutNotifications
        {
            get => AppSettings.GetValueOrDefault(SignalAboutNotificationsKey, true);
            set => AppSettings.AddOrUpdateValue(SignalAboutNotificationsKey, value);
        }

        /// <summary>
        /// Made once per installation.
        /// </summary>
        public static string GoogleAnalyticsUserId
        {
            get
            {
                var id = AppSettings.GetValueOrDefault(GoogleAnalyticsUserIdKey, string.Empty);
                // The first read makes a new GUID and stores it, and later reads return that same
                // value.
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString();
                    AppSettings.AddOrUpdateValue(GoogleAnalyticsUserIdKey, id);
                }
                return id;
            }
        }

        /// <summary>
        /// Remembered accounts, kept in the preferences as one JSON list.
        /// </summary>
        public class AccountStore
        {
            /// <summary>
            /// An empty or missing entry gives an empty list.
            /// </summary>
            List<Account> load() =>
                JsonConvert.DeserializeObject<List<Account>>(AppSettings.GetValueOrDefault(AccountsKey, "[]")) ?? new List<Account>();

            void store(List<Account> accounts) => AppSettings.AddOrUpdateValue(AccountsKey, JsonConvert.SerializeObject(accounts));

            /// <summary>
            /// Matches the address exactly; if several accounts share it, the last one in the list
            /// (the latest saved) wins.
            /// </summary>
            public Account FindAccountForService(string url) => load().LastOrDefault(a => a.ServerUrl == url);

            public void Delete(string login, string serverId)
            {
                var accounts = load();
                // Login matches ignoring case and server exactly, so "Admin" and "admin" on the
                // same server are one account.
                accounts.RemoveAll(a => string.Equals(a.Login, login, StringComparison.OrdinalIgnoreCase) && a.ServerUrl == serverId);
                store(accounts);
            }

            public void Save(Account account)
            {
                var accounts = load();
                // Removing before adding replaces an existing entry and moves it to the end, so
                // there is at most one per login and server, and FindAccountForService prefers the
                // most recently saved one.
                accounts.RemoveAll(a => string.Equals(a.Login, account.Login, StringComparison.OrdinalIgnoreCase) && a.ServerUrl == account.ServerUrl);
                accounts.Add(account);
                store(accounts);
            }
        }
    }
}
