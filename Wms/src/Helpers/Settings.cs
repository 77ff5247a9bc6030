/*
 * Keeps the app's preferences in the cross-platform settings store, with one string key per
 * property. Scalar properties go to the store on every get and set. The two string lists are
 * stored as JSON and cached in static fields after their first read. The selected print device and
 * printer connection are held only in static memory, so they are not persisted. Several getters
 * pass their key constant as the default too, so before the first save they return the key text
 * itself.
 */
using Acr.UserDialogs;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Common.Core.Tools;
using Newtonsoft.Json;
using LinkOS.Plugin.Abstractions;
using Plugin.Bluetooth.Abstractions;
using Plugin.Media.Abstractions;


namespace Wms.Helpers
{
    /// <summary>
    /// Settings
    /// </summary>
    public static class Settings
    {
#region ПЕРЕМЕННЫЕ

        private const string SettingsKey = "settings_key";
        /// <summary>
        /// GeneralSettings returns this default whenever SettingsKey has never been written.
        /// </summary>
        private static readonly string SettingsDefault = string.Empty;
       
        private const string _automaticallyOfflineMode = "AUTOMATICALLYOFFLINEMODE";

        /// <summary>
        /// Serves both as the storage key and as the default value that LastProcessType returns
        /// before anything is saved.
        /// </summary>
        private const string _lastProcessType = "SP1";//process type по умолчанию
        /// <summary>
        /// Likewise both the key and the default that LastProcessName returns before anything is
        /// saved.
        /// </summary>
        private const string _lastProcessName = "Отгрузка";// процесс по умолчанию

        private const string _labelZplKey = "LabelZPL";
        private const string _ipAddress = "IP-address";


        /// <summary>
        /// Выбранное устройство печати
        /// </summary>
        private static IBluetoothDevice _activeBlueToothDevice;
        /// <summary>
        /// Used as both the key and the default for PrintAddress, so an unsaved address reads back
        /// as this text.
        /// </summary>
        private const string _printAddress = "BT:00:00:00:00:00";

        /// <summary>
        /// Выбранный тип печати
        /// </summary>
        private const string _printType = "BT";
        /// <summary>
        /// Although it holds text, this is only the storage key under which the CustomPrintType
        /// bool is saved.
        /// </summary>
        private static string _customPrintType = "false";

   

        /// <summary>
        /// Storage key for PhotoSize, which is saved as the enum's int value.
        /// </summary>
        private static string _photoSize = "photoSize";


        #endregion
        #region PROPERTY
        
        /// <summary>
        /// Cache behind MaximazedMenu: once it is filled, the getter returns this list and ignores
        /// the stored JSON.
        /// </summary>
        private static List<string> _maximazedMenuList;
        
        /// <summary>
        /// Resolved on every access, so each persisted property reads and writes the shared store
        /// directly.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        public static string MediaType => "IMAGE";

        /// <summary>
        /// Offline Mode
        /// </summary>
        public static bool AutomaticallyOfflineMode
        {
            get { return AppSettings.GetValueOrDefault(_automaticallyOfflineMode, default(bool)); }
            set { AppSettings.AddOrUpdateValue(_automaticallyOfflineMode, value); }
        }

        public static string LastProcessType
        {
            get { return AppSettings.GetValueOrDefault(_lastProcessType, _lastProcessType); }
            set { AppSettings.AddOrUpdateValue(_lastProcessType, value); }
        }

        public static string LastProcessName
        {
            get { return AppSettings.GetValueOrDefault(_lastProcessName, _lastProcessName); }
            set { AppSettings.AddOrUpdateValue(_lastProcessName, value); }
        }
        
        public static string GeneralSettings
        {
            get { return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault); }
            set { AppSettings.AddOrUpdateValue(SettingsKey, value); }
        }

        public static string LabelZpl
        {
            get { return AppSettings.GetValueOrDefault(_labelZplKey, default(string)); }
            set { AppSettings.AddOrUpdateValue(_labelZplKey, value); }
        }

        public static string IpAddress
        {
            get { return AppSettings.GetValueOrDefault(_ipAddress, default(string)); }
            set { AppSettings.AddOrUpdateValue(_ipAddress, value); }
        }

        /// <summary>
        /// Выбранное устройство печати
        /// </summary>
        public static IBluetoothDevice ActiveBlueToothDevice
        {
            get
            {
                // Held only in memory: after a restart this is null until a device is assigned
                // again.
                return _activeBlueToothDevice;
            }

            set
            {
                _activeBlueToothDevice = value;
            }
        }

        /// <summary>
        /// Printer connection
        /// </summary>
        public static IConnection BtConnection { get; set; }

        /// <summary>
        /// Выбранный тип печати
        /// </summary>
        public static bool CustomPrintType
        {
            get { return AppSettings.GetValueOrDefault(_customPrintType, default(bool)); }
            set { AppSettings.AddOrUpdateValue(_customPrintType, value); }
        }


        public static PhotoSize PhotoSize
        {
            // The enum round-trips as an int, and PhotoSize.Full is returned when nothing is
            // stored.
            get { return (PhotoSize)AppSettings.GetValueOrDefault(_photoSize, (int)PhotoSize.Full); }
            set { AppSettings.AddOrUpdateValue(_photoSize, (int)value); }
        }

        public enum DirectionScroll { Start, Finish }

        public enum EditMode { Add, Edit, Delete, View, MultiEdit }
        
        public static List<string> MaximazedMenu
        {
            get
            {
                var json = AppSettings.GetValueOrDefault("MaximazedMenu", default(string));
                // Empty or missing JSON gives a new empty list. Changing the returned list in
                // place is not saved until the list is assigned back through the setter.
                return _maximazedMenuList ?? (_maximazedMenuList = string.IsNullOrWhiteSpace(json) ?
                                                  new List<string>() :
                                                  JsonConvert.DeserializeObject<List<string>>(json));
            }
            set
            {
                _maximazedMenuList = value;
                // Updates the cache and the stored JSON together, so later reads see the new list.
                AppSettings.AddOrUpdateValue("MaximazedMenu", JsonConvert.SerializeObject(value));
            }
        }


        private static ObservableCollectionFast<string> _downloadedIconPaths;

        public static ObservableCollectionFast<string> DownloadedIconPaths
        {
            get
            {
                // Loads and subscribes only once, so a single handler is attached for the life of
                // the process.
                if (_downloadedIconPaths == null)
                {
                    var json = AppSettings.GetValueOrDefault("DownloadedIconPaths", default(string));
                    _downloadedIconPaths = string.IsNullOrWhiteSpace(json) ?
                                                  new ObservableCollectionFast<string>() :
                                                  JsonConvert.DeserializeObject<ObservableCollectionFast<string>>(json);
                    // Every add, remove or reset writes back through the private setter, which
                    // reserializes the whole collection. The caller never has to save it
                    // explicitly.
                    _downloadedIconPaths.CollectionChanged += (sender, args) =>
                    {
                        DownloadedIconPaths = _downloadedIconPaths;
                    };
                }

                return _downloadedIconPaths;
            }
            private set
            {
                _downloadedIconPaths = value;
                AppSettings.AddOrUpdateValue("DownloadedIconPaths", JsonConvert.SerializeObject(value));
            }
        }





        /// <summary>
        /// Выбранный адрес печати
        /// </summary>
        public static string PrintAddress
        {
            get { return AppSettings.GetValueOrDefault(_printAddress, _printAddress); }
            set { AppSettings.AddOrUpdateValue(_printAddress, value); }
        }

        public static string PrintType
        {
            // default(string) is null, so the ?? makes "SR" the value returned when no print type
            // is stored.
            get { return AppSettings.GetValueOrDefault(_printType, default(string)?? "SR"); }
            set { AppSettings.AddOrUpdateValue(_printType, value); }
        }

        #endregion
        
    }
}
