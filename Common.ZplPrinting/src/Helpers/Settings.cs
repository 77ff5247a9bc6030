/*
 * Holds printing configuration in static members. Label ZPL, IP address, print address, print type
 * and the custom-print flag are read and written through AppSettings. The active Bluetooth device,
 * its open connection and the two limits live only in process memory. ZplPrint reads and replaces
 * the device and the connection here, so later prints reuse them.
 */
using System.Collections.Generic;
using Plugin.Bluetooth.Abstractions;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using LinkOS.Plugin.Abstractions;

namespace Common.ZplPrinting.Helpers
{
    public class Settings : Common.Core.Helpers.Settings
    {
        
        const string _labelZplKey = "LabelZPL";
        const string _ipAddress = "IP-address";
        static int _maxStream = 1;
        static int _maxNumber = 1;
        static IBluetoothDevice _activeBlueToothDevice = null;
        /// <summary>
        /// The print address and print type constants each serve as both the settings key and the
        /// default value, so an unset PrintType reads back as "BT".
        /// </summary>
        const string _printAddress = "BT:00:00:00:00:00";
        const string _printType = "BT";
       

        public static string LabelZpl
        {
            get => AppSettings.GetValueOrDefault(_labelZplKey,null);
            set => AppSettings.AddOrUpdateValue(_labelZplKey, value);
        }

        public static string IpAddress
        {
            get => AppSettings.GetValueOrDefault(_ipAddress, null);
            set => AppSettings.AddOrUpdateValue(_ipAddress, value);
        }

        public static int MaxStream { get => _maxStream; set => _maxStream = value; }
        public static int MaxNumber { get => _maxNumber; set => _maxNumber = value; }
        public static IBluetoothDevice ActiveBlueToothDevice { get => _activeBlueToothDevice; set => _activeBlueToothDevice = value; }

        /// <summary>
        /// Shared with ZplPrint, which reuses this connection when it is non-null and sets it to
        /// null after a failed Bluetooth open.
        /// </summary>
        public static IConnection BtConnection {get;set;}

        static string _customPrintType = "false";
        public static bool CustomPrintType
        {
            get => AppSettings.GetValueOrDefault(_customPrintType, false);
            set => AppSettings.AddOrUpdateValue(_customPrintType, value);
        }       

        public static string PrintAddress
        {
            get => AppSettings.GetValueOrDefault(_printAddress, _printAddress);
            set => AppSettings.AddOrUpdateValue(_printAddress, value);
        }

        public static string PrintType
        {
            get => AppSettings.GetValueOrDefault(_printType, _printType);
            set => AppSettings.AddOrUpdateValue(_printType, value);
        }


        public static Dictionary<string, string> TypeList = new Dictionary<string, string>();

        public static Dictionary<string, Dictionary<string, string>> ReasonList = new Dictionary<string, Dictionary<string, string>>();
    }

}
