/*
 * Finds a printer over Bluetooth or TCP and sends label text to it. GetActiveBlueToothDevice
 * reconnects the cached device or connects the first paired one, then stores the device and an
 * opened connection in Settings. PrintBluetooth reuses those or starts that search. Both print
 * paths end in Print, which closes the connection whenever it is still open, so the stored
 * Bluetooth connection is reopened on its next use.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LinkOS.Plugin;
using LinkOS.Plugin.Abstractions;
using Plugin.Bluetooth.Abstractions;
using Xamarin.Forms;
using Settings = Common.ZplPrinting.Helpers.Settings;

namespace Common.ZplPrinting
{
    public class ZplPrint
    {
        /// <summary>
        /// Returns a connected Bluetooth device, or null. showMessage controls only the dialogs for
        /// an unsupported or switched-off adapter; an exception while checking the adapter state
        /// returns null without a message.
        /// </summary>
        public async Task<IBluetoothDevice> GetActiveBlueToothDevice(bool showMessage)
        {
            IBluetoothDevice activeDevice = Settings.ActiveBlueToothDevice;
            if (activeDevice != null)
            {
                await activeDevice.Connect();
                if (activeDevice.IsConnected)
                    return activeDevice;

                activeDevice = null;
                Settings.ActiveBlueToothDevice = null;
            }

            using (IBluetooth bluetooth = DependencyService.Get<IBluetoothService>().GetBluetooth())
            {
                if (bluetooth == null || !bluetooth.IsAvailable)
                {
                    if (showMessage)
                    {
                        UserDialogs.Instance.ShowError("Данное устройство не поддерживает bluetooth соединения.", 2000);
                        await Task.Delay(50);
                    }
                    return null;
                }

                try
                {
                    if (!bluetooth.IsTurnedOn)
                    {
                        if (showMessage)
                        {
                            UserDialogs.Instance.ShowError("На данном устройстве отключен bluetooth. Включите и попробуйте еще раз.", 2000);
                            await Task.Delay(50);
                        }
                        return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }

                // Paired devices are tried in the order returned; the first that reports connected
                // is chosen and the rest are not tried.
                foreach (IBluetoothDevice device in await bluetooth.GetPairedDevices())
                {
                    await device.Connect();
                    if (device.IsConnected)
                    {
                        activeDevice = device;
                        break;
                    }
                }
            }

            if (activeDevice != null)
            {
                string deviceAddress = activeDevice.Address;
                // A blank device address falls back to the stored PrintAddress, and an existing
                // stored connection is kept instead of building a new one.
                string address = string.IsNullOrWhiteSpace(deviceAddress) ? Settings.PrintAddress : deviceAddress;
                IConnection connection = Settings.BtConnection ?? ConnectionBuilder.Current.Build(address);
                if (!connection.IsConnected)
                    connection.Open();

                Settings.BtConnection = connection;
                Settings.ActiveBlueToothDevice = activeDevice;
            }

            return activeDevice;
        }

        /// <summary>
        /// Sends one label over TCP to the IP address, on a connection of its own: the stored
        /// shared connection is the Bluetooth printer's.
        /// </summary>
        public bool PrintTcp(string ipAddress, string zplLabel)
        {
            IConnection connection = ConnectionBuilder.Current.Build("TCP:" + ipAddress);
            if (connection == null)
                return false;

            // Makes up to 30 open attempts, and only an Open that throws waits one second, so the
            // worst case blocks the calling thread for about 30 seconds. The loop stops as soon as
            // the connection reports open.
            int attempts = 0;
            do
            {
                try
                {
                    attempts++;
                    connection.MaxTimeoutForRead = 1;
                    connection.Open();
                }
                catch (Exception)
                {
                    Task.Delay(TimeSpan.FromSeconds(1)).Wait();
                }
            } while (!connection.IsConnected && attempts < 30);

            // Print is called even when no attempt succeeded; it tries one more Open and returns
            // false if that throws.
            try
            {
                return Print(connection, zplLabel);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Chooses the printer address in this order: the stored PrintAddress when CustomPrintType
        /// is on and the address is not blank, then the cached device's address, then a fresh
        /// search with dialogs. For example, with CustomPrintType off and no cached device,
        /// GetActiveBlueToothDevice(true) runs.
        /// </summary>
        public async Task<bool> PrintBluetooth(string zplLabel)
        {
            IBluetoothDevice activeDevice = Settings.ActiveBlueToothDevice;
            string customAddress = Settings.CustomPrintType ? Settings.PrintAddress : string.Empty;
            string macAddress = customAddress;
            if (string.IsNullOrWhiteSpace(customAddress))
            {
                if (activeDevice != null)
                {
                    macAddress = activeDevice.Address;
                }
                else
                {
                    IBluetoothDevice device = await GetActiveBlueToothDevice(true);
                    macAddress = device == null ? string.Empty : device.Address;
                }
            }

            if (string.IsNullOrEmpty(macAddress))
            {
                UserDialogs.Instance.ShowError("Не найден подключенный по Bluetooth принтер для печати. Подключите принтер и попробуйте еще раз.", 2000);
                await Task.Delay(50);
                return false;
            }

            try
            {
                // The address matters only when no connection is stored; an existing stored
                // connection is reused whatever the address is.
                IConnection connection = Settings.BtConnection ?? ConnectionBuilder.Current.Build(macAddress);
                if (!connection.IsConnected)
                    connection.Open();

                if (!connection.IsConnected)
                {
                    Settings.BtConnection = null;
                    UserDialogs.Instance.ShowError("Не удалось подключиться к принтеру для печати по Bluetooth.", 2000);
                    await Task.Delay(50);
                    return false;
                }

                Settings.BtConnection = connection;
                return Print(connection, zplLabel);
            }
            catch
            {
                UserDialogs.Instance.ShowError("Не удалось подключиться к принтеру для печати по Bluetooth.", 2000);
                await Task.Delay(50);
            }
            return false;
        }

        /// <summary>
        /// Opens the connection if needed, checks the printer language, writes the label bytes and
        /// returns true; any exception gives false. The finally block closes the connection if it
        /// is open, including after a failed language check.
        /// </summary>
        public bool Print(IConnection connection, string label)
        {
            try
            {
                if (!connection.IsConnected)
                    connection.Open();

                if (!CheckPrinterLanguage(connection))
                    return false;

                Encoding encoding;
                // Text with the ZPL start or end marker is sent as UTF-8 and anything else as
                // Windows-1251; for example "^XA^FDABC^XZ" goes as UTF-8.
                if (label.Contains("^XA") || label.Contains("^XZ"))
                    encoding = Encoding.UTF8;
                else
                    encoding = Encoding.GetEncoding("Windows-1251");

                byte[] data = encoding.GetBytes(label);
                connection.Write(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (connection.IsConnected)
                    connection.Close();
            }
        }

        /// <summary>
        /// Returns false if the connection cannot be opened. Only the "BT" print type, which is the
        /// default, checks the printer; any other type writes a fixed setup string and returns true
        /// without reading a reply.
        /// </summary>
        public bool CheckPrinterLanguage(IConnection connection)
        {
            if (!connection.IsConnected)
            {
                try
                {
                    connection.Open();
                }
                catch (Exception)
                {
                    return false;
                }
            }

            if (Settings.PrintType == "BT")
            {
                // These Zebra SGD commands set the media type, gap sensing and ZPL as the device
                // language before the language is read back.
                string mediaTypeCommand = "! U1 setvar \"media.type\" \"label\"";
                string senseModeCommand = "! U1 setvar \"media.sense_mode\" \"gap\"";
                connection.Write(Encoding.UTF8.GetBytes(mediaTypeCommand));
                connection.Write(Encoding.UTF8.GetBytes(senseModeCommand));
                string languageCommand = "! U1 setvar \"device.languages\" \"zpl\"\r\n\r\n";
                connection.Write(Encoding.UTF8.GetBytes(languageCommand));
                // Sends the getvar query and waits for a reply; the printer counts as ZPL only if
                // the reply text contains "zpl".
                byte[] response = connection.SendAndWaitForResponse(Encoding.UTF8.GetBytes("! U1 getvar \"device.languages\"\r\n\r\n"), 500, 100, null);
                if (!Encoding.UTF8.GetString(response, 0, response.Length).Contains("zpl"))
                {
                    UserDialogs.Instance.Toast("Printer language not set. Not a ZPL printer.");
                    return false;
                }
                return true;
            }

            string setupCommand = "~SD10~TA000~JSN^XA^SZ2^PW405^LL639^PON^PR2,2^PMN^MNN^LS0^MTT^MMT,N^MPE^XZ^XA^JUS^XZ";
            connection.Write(Encoding.UTF8.GetBytes(setupCommand));
            return true;
        }
    }
}
