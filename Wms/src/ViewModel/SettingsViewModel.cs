/*
 * Backs the settings page: toggles pass straight through to two static settings classes, and
 * language and printer pickers are built from code-to-label dictionaries. The option lists start
 * empty and are filled only by the Load methods, and a picker index is mapped back to its code by
 * position in the same dictionary. The constructor also builds a version string for display.
 */
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Common.Core.ViewModel;
using PrinterHelperSettings = Wms.Helpers.Settings;
using WmsHelperSettings = Common.Core.Helpers.Settings;
using Xamarin.Forms;
using Common.Core.Interfaces;
using Common.ZplPrinting.Helpers;
using Wms.Resources;

// ReSharper disable once CheckNamespace
namespace Wms.ViewModel
{
    public class SettingsViewModel : BaseViewModel
    {
        private string _versionName;
        
        /// <summary>
        /// Maps culture codes to localized language names; the names feed LanguageOptions and a
        /// chosen index maps back to the code.
        /// </summary>
        public readonly Dictionary<string, string> LanguageDictionary;
        /// <summary>
        /// Maps print type codes to localized labels in the same way for PrinterOptions.
        /// </summary>
        public readonly Dictionary<string, string> PrintTypesDictionary;
        
        public List<string> LanguageOptions { get; set; }
        
        public List<string> PrinterOptions { get; set; }

        /// <summary>
        /// Like the toggles below, this property reads and writes the stored setting directly and
        /// raises no change notification.
        /// </summary>
        public bool AutomaticallyOfflineMode
        {
            get => PrinterHelperSettings.AutomaticallyOfflineMode;
            set => PrinterHelperSettings.AutomaticallyOfflineMode = value;
        }

        public string VersionName
        {
            get => this._versionName;
            set => SetPropertyChanged(ref this._versionName, value);
        }

        public string ServerName
        {
            // Uses the entry flagged current; if no entry is flagged the result is null.
            get { return WmsHelperSettings.Urls.FirstOrDefault(url => url.IsCurrent)?.Title; }
        }

        public string ServerUrl
        {
            // Same lookup as ServerName, so both always describe the same entry.
            get { return WmsHelperSettings.Urls.FirstOrDefault(url => url.IsCurrent)?.FullWebServiceUrl; }
        }

        public bool SoundOnScan
        {
            get => WmsHelperSettings.SoundOnScan;
            set => WmsHelperSettings.SoundOnScan = value;
        }
        
        public bool ReScan
        {
            get => WmsHelperSettings.ReScan;
            set => WmsHelperSettings.ReScan = value;
        }
        
        public bool AvailableAllBarcodeFormats
        {
            get => WmsHelperSettings.AvailableAllBarcodeFormats;
            set => WmsHelperSettings.AvailableAllBarcodeFormats = value;
        }
        
        public bool QrCodeAvailable
        {
            get => WmsHelperSettings.QrCodeAvailable;
            set => WmsHelperSettings.QrCodeAvailable = value;
        }
        
        public bool BarcodeEan13Available
        {
            get => WmsHelperSettings.BarcodeEAN13Available;
            set => WmsHelperSettings.BarcodeEAN13Available = value;
        }
        
        public bool BarcodeEan8Available
        {
            get => WmsHelperSettings.BarcodeEAN8Available;
            set => WmsHelperSettings.BarcodeEAN8Available = value;
        }
        
        public bool Barcode128Available
        {
            get => WmsHelperSettings.Barcode128Available;
            set => WmsHelperSettings.Barcode128Available = value;
        }

        public SettingsViewModel()
        {
            this.LanguageDictionary = new Dictionary<string, string>
            {
                { "ru-RU", WmsResources.Russian },
                { "uk-UA", WmsResources.Ukrainian },
                { "en-US", WmsResources.English }
            };

            this.PrintTypesDictionary = new Dictionary<string, string>
            {
                // НАИМЕНОВАНИЕ ПРИНТЕРА
                { "SR", WmsResources.ByPrinterName },
                // Bluetooth
                { "BT", WmsResources.Bluetooth },
                // Wi-Fi
                { "WF", WmsResources.WiFi },
                // НАИМЕНОВАНИЕ ПРИНТЕРА В ПАМЯТИ УСТРОЙСТВА
                { "LP", WmsResources.LocalPrinter }
            };

            this.Title = WmsResources.Settings;
            this.LanguageOptions = new List<string>();
            this.PrinterOptions = new List<string>();
            var versionInfo = DependencyService.Get<IVersionProvider>();
            // A blank assembly code is shown as "0", so version "1.2" with no code displays
            // "1.2.0".
            string assemblyCode = string.IsNullOrWhiteSpace(versionInfo.AssemblyCode) ? "0" : versionInfo.AssemblyCode;
            this.VersionName = $"{versionInfo.VersionName}.{assemblyCode}";
        }

        public void SelectNewLanguage(int languageIndex)
        {
            // The index is taken as a position in LanguageDictionary, matching the order used when
            // LanguageOptions is built.
            WmsHelperSettings.Culture = this.LanguageDictionary.ElementAt(languageIndex).Key;
        }

        public void LoadLanguageOptions()
        {
            // Replaces the list instead of filling it, and no change notification is raised, so a
            // bound view does not pick up the new list by itself.
            this.LanguageOptions = this.LanguageDictionary
                .Select(languageOption => languageOption.Value)
                .ToList();
        }

        public void SelectNewPrintType(int printTypeIndex, string address)
        {
            // A negative index, such as -1 when nothing is picked, leaves both the print type and
            // the address unchanged.
            if (printTypeIndex < 0)
                return;

            PrinterHelperSettings.PrintType = this.PrintTypesDictionary.ElementAt(printTypeIndex).Key;
            // The address goes to the shared printing settings, while the print type code goes to
            // the app's own settings class.
            Common.ZplPrinting.Helpers.Settings.PrintAddress = address;
        }

        public void LoadPrinterOptions()
        {
            // Also replaces the list without a notification, so it should run before the picker
            // reads PrinterOptions.
            this.PrinterOptions = this.PrintTypesDictionary.Select(type => type.Value)
                .ToList();
        }
    }
}
