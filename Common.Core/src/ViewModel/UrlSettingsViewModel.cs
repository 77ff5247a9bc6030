/*
 * Manages the stored list of server addresses and which one is current. Settings.Urls is always
 * handled as a whole: each change reads the list, edits it and assigns it back. AdjustColoring
 * rebuilds the bound collection from that list and records this instance as the shown one, so the
 * static MessagingCenter handlers can refresh it. A new address is checked with ConnectionHelper
 * before it is saved. Choosing an entry, or deleting the current one, sends UrlChanged with the
 * entry that is now current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Common.Core.Helpers;
using Common.Core.Properties;
using Common.Core.View;
using Common.EUSign.Model;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
    /// <summary>
    /// The list of server addresses (Settings.Urls) and the current one (Settings.Url): add, edit,
    /// choose and delete; a change of the current address is announced with UrlChanged.
    /// </summary>
    public class UrlSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// A static token that owns the static subscriptions; they last for the whole process
        /// rather than for one instance.
        /// </summary>
        static readonly object Subscriber = new object();
        /// <summary>
        /// The instance that last called AdjustColoring; the static handlers act on it and do
        /// nothing while it is null.
        /// </summary>
        static UrlSettingsViewModel _shown;

        static UrlSettingsViewModel()
        {
            MessagingCenter.Subscribe<ApplicationBase>(Subscriber, "UrlEdit", sender => _shown?.AddNewConnection.Execute(null));
            MessagingCenter.Subscribe<ApplicationBase, WebServiceURLViewModel>(Subscriber, "UrlAdded", (sender, added) =>
            {
                var urls = Settings.Urls;
                // An entry with the same full address is replaced rather than duplicated, and the
                // new entry goes to the end.
                urls.RemoveAll(u => u.FullWebServiceUrl == added.FullWebServiceUrl);
                urls.Add(added);
                Settings.Urls = urls;
                _shown?.AdjustColoring();
            });
        }

        public UrlSettingsViewModel()
        {
            WebServiceURLs = new ObservableCollection<WebServiceURLViewModel>();
            // Fills the list at once and makes this instance the shown one.
            AdjustColoring();
        }

        public virtual string Url
        {
            // Reads and writes Settings.Url directly, so every instance and every IsCurrent check
            // see the same value.
            get => Settings.Url;
            set
            {
                Settings.Url = value;
                SetPropertyChanged();
            }
        }

        ObservableCollection<WebServiceURLViewModel> _webServiceURLs;
        public ObservableCollection<WebServiceURLViewModel> WebServiceURLs
        {
            get => _webServiceURLs;
            set => SetPropertyChanged(ref _webServiceURLs, value);
        }

        public bool IsAddConnectionVisible => true;

        public bool IsCheckNetworkVisible => true;

        public bool NeedCheckNetworkStatus
        {
            get => Settings.CheckNetworkStatus;
            set
            {
                Settings.CheckNetworkStatus = value;
                SetPropertyChanged();
            }
        }

        Command _addNewConnection;
        public Command AddNewConnection => _addNewConnection ?? (_addNewConnection = new Command(async () =>
        {
            var address = await Application.Current.MainPage.DisplayPromptAsync(Resources.AddConnection, Resources.WebServiceAddress, initialValue: "http://");
            await saveAddress(null, address);
        }));

        Command _addSecureConnection;
        public ICommand AddSecureConnection => _addSecureConnection ?? (_addSecureConnection = new Command(async () =>
            await Application.Current.MainPage.Navigation.PushAsync(new SecureConnectionPage(new SecureConnectionViewModel()))));

        /// <summary>
        /// Rereads the list and marks the current address in the app's colour; the page calls it on
        /// each appearance.
        /// </summary>
        public void AdjustColoring()
        {
            _shown = this;
            // The collection is cleared and refilled, not merged, so removed entries disappear and
            // changes made in Settings show up.
            WebServiceURLs.Clear();
            foreach (var url in Settings.Urls)
            {
                url.Owner = this;
                // IsCurrent compares against Settings.Url, so only entries whose full address
                // equals it get the app colour.
                url.Color = url.IsCurrent ? ApplicationBase.Current.MainAppColor : Color.Gray;
                WebServiceURLs.Add(url);
            }
        }

        /// <summary>
        /// Checks the address with the server; a reachable one is saved (replacing the edited entry)
        /// and becomes current.
        /// </summary>
        async System.Threading.Tasks.Task saveAddress(WebServiceURLViewModel edited, string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return;
            address = address.Trim().TrimEnd('/');
            // The URL returned here, not the typed address, is what gets stored; null or empty
            // means the check failed and nothing is saved.
            var url = await ConnectionHelper.CheckConnection(address, true);
            if (string.IsNullOrEmpty(url))
                return;

            var urls = Settings.Urls;
            // Drops any entry with the new address and, when editing, the old entry too, so an
            // edit replaces its entry without leaving a duplicate.
            urls.RemoveAll(u => u.FullWebServiceUrl == url || (edited != null && u.FullWebServiceUrl == edited.FullWebServiceUrl));
            var entry = new WebServiceURLViewModel { Title = new Uri(url).Authority, WebServiceUrl = url, FullWebServiceUrl = url };
            urls.Add(entry);
            Settings.Urls = urls;
            choose(entry);
        }

        void choose(WebServiceURLViewModel entry)
        {
            // Writes Settings.Url; Url below writes it again and raises PropertyChanged.
            entry.IsCurrent = true;
            Url = entry.FullWebServiceUrl;
            AdjustColoring();
            // Sent after the list is redrawn, with the chosen entry.
            MessagingCenter.Send(ApplicationBase.Current, ApplicationBase.UrlChanged, entry);
        }

        void delete(WebServiceURLViewModel entry)
        {
            var urls = Settings.Urls;
            urls.RemoveAll(u => u.FullWebServiceUrl == entry.FullWebServiceUrl);
            Settings.Urls = urls;
            if (entry.IsCurrent)
            {
                // Falls back to the first remaining address, or to an empty string when none
                // remains; in that case no UrlChanged is sent.
                Url = urls.FirstOrDefault()?.FullWebServiceUrl ?? string.Empty;
                var current = urls.FirstOrDefault();
                if (current != null)
                    MessagingCenter.Send(ApplicationBase.Current, ApplicationBase.UrlChanged, current);
            }
            AdjustColoring();
        }

        /// <summary>
        /// One server address; a secure one goes through a local tunnel to its gateway.
        /// </summary>
        public class WebServiceURLViewModel
        {
            public string Title { get; set; }

            public string WebServiceUrl { get; set; }

            public string FullWebServiceUrl { get; set; }

            public string GatewayAddress { get; set; }

            public int GatewayPort { get; set; }

            public int LocalPort { get; set; }

            public string FileKeyName { get; set; }

            public bool IsSecure { get; set; }

            public bool UseHardwareKey { get; set; }

            public HardwareKey HardwareKey { get; set; }

            public KCC CertificationCenter { get; set; }

            /// <summary>
            /// The current address is the one in Settings.Url.
            /// </summary>
            [JsonIgnore]
            public bool IsCurrent
            {
                // Worked out from Settings.Url on every read, so it is never stored, and
                // JsonIgnore keeps it out of the saved list.
                get => !string.IsNullOrEmpty(FullWebServiceUrl) && FullWebServiceUrl == Settings.Url;
                set
                {
                    // Setting false does nothing; an entry stops being current only when another
                    // one is made current.
                    if (value)
                        Settings.Url = FullWebServiceUrl;
                }
            }

            [JsonIgnore]
            public Color Color { get; set; }

            /// <summary>
            /// Set by AdjustColoring. DeleteCommand does nothing while it is null.
            /// </summary>
            [JsonIgnore]
            internal UrlSettingsViewModel Owner { get; set; }

            /// <summary>
            /// Editing asks for the address again; an unchanged address just becomes current.
            /// </summary>
            [JsonIgnore]
            public ICommand EditCommand => new Command(async () =>
            {
                // Secure entries open the secure-connection form filled from this entry; plain
                // entries prompt for the address again.
                if (IsSecure)
                {
                    var secure = new SecureConnectionViewModel();
                    secure.FillData(this);
                    await Application.Current.MainPage.Navigation.PushAsync(new SecureConnectionPage(secure));
                    return;
                }
                var address = await Application.Current.MainPage.DisplayPromptAsync(Title, Resources.WebServiceAddress, initialValue: WebServiceUrl);
                // Cancelling gives null and leaves everything as it was.
                if (address == null)
                    return;
                if (address.Trim().TrimEnd('/') == FullWebServiceUrl)
                    Owner?.choose(this);
                else
                    await Owner?.saveAddress(this, address);
            });

            [JsonIgnore]
            public ICommand DeleteCommand => new Command(() => Owner?.delete(this));
        }
    }
}
