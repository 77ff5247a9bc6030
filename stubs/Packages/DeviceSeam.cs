// Stand-in: the seam between the stand-in packages and the phone (stubs/Device), which fills it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Plugin.Calendars.Abstractions;
using ZXing;

namespace Stubs
{
    /// <summary>What a stand-in package puts on the device's screen. Kinds from Alert on are questions.</summary>
    public enum DeviceRequestKind
    {
        Toast,
        Error,
        Loading,
        LoadingHidden,
        Share,
        Browser,
        Sms,
        PhoneCall,
        Email,
        NotificationCancelled,
        Calendar,
        Label,
        Alert,
        Confirm,
        Permission,
        SignIn,
        TakePhoto,
        PickPhoto,
        TakeVideo,
        PickFile,
    }

    public sealed class DeviceRequest
    {
        public DeviceRequestKind Kind { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }

        /// <summary>The buttons of an Alert, Confirm or Permission question; the first accepts.</summary>
        public string[] Options { get; set; }

        /// <summary>The bytes a label printer received (Label).</summary>
        public byte[] Data { get; set; }

        /// <summary>The answer given on the device; null when cancelled or when no device is attached.</summary>
        public string Answer { get; set; }

        public bool IsQuestion => Kind >= DeviceRequestKind.Alert;
    }

    /// <summary>A Bluetooth label printer paired with the device.</summary>
    public class DevicePrinter
    {
        public string Name { get; set; }

        /// <summary>MAC address, e.g. "AC:3F:A4:00:00:01".</summary>
        public string Address { get; set; }

        public List<byte[]> Received { get; } = new List<byte[]>();

        /// <summary>Takes the bytes written to the printer and shows them on the device.</summary>
        public virtual void Receive(byte[] data)
        {
            lock (Received)
            {
                Received.Add(data);
            }
            DeviceSeam.Show(new DeviceRequest { Kind = DeviceRequestKind.Label, Title = Name ?? Address, Text = DeviceSeam.Decode(data), Data = data });
        }

        /// <summary>The printer's answer to a query; a ZPL printer answers "zpl".</summary>
        public virtual byte[] Reply(byte[] request)
        {
            return Encoding.UTF8.GetBytes("\"zpl\"");
        }
    }

    public static class DeviceSeam
    {
        static readonly List<DeviceRequest> history = new List<DeviceRequest>();
        static bool networkOn = true;

        /// <summary>
        /// The device's screen: shows a request and, for a question, completes with the answer (null = cancel).
        /// Null when no device is attached: requests are only recorded and questions get null.
        /// </summary>
        public static Func<DeviceRequest, Task<string>> Screen { get; set; }

        /// <summary>Everything shown or asked so far, oldest first.</summary>
        public static IReadOnlyList<DeviceRequest> History
        {
            get
            {
                lock (history)
                {
                    return history.ToArray();
                }
            }
        }

        /// <summary>The preferences file (Plugin.Settings).</summary>
        public static string SettingsPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".device", "settings.json");

        /// <summary>The device's network switch; the machine's own network state applies as well. Setting it raises the change event.</summary>
        public static bool NetworkOn
        {
            get => networkOn;
            set
            {
                networkOn = value;
                NetworkChanged?.Invoke();
            }
        }

        internal static event Action NetworkChanged;

        public static List<DevicePrinter> Printers { get; } = new List<DevicePrinter>();

        public static bool BluetoothOn { get; set; } = true;

        public static string Model { get; set; } = "Stand-in phone";
        public static string Version { get; set; } = "10";

        public static List<Calendar> Calendars { get; } = new List<Calendar>();
        public static List<CalendarEvent> CalendarEvents { get; } = new List<CalendarEvent>();

        /// <summary>The camera reads a code: raises OnScanResult of the open scanner. False when no scanner takes it.</summary>
        public static bool Scan(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            return ZXing.Net.Mobile.Forms.ZXingScannerView.Deliver(new Result(text, format));
        }

        public static bool IsScannerOpen => ZXing.Net.Mobile.Forms.ZXingScannerView.AnyScanning;

        internal static void Show(DeviceRequest request)
        {
            lock (history)
            {
                history.Add(request);
            }
            Screen?.Invoke(request);
        }

        internal static async Task<string> Ask(DeviceRequest request)
        {
            lock (history)
            {
                history.Add(request);
            }
            var screen = Screen;
            request.Answer = screen == null ? null : await screen(request).ConfigureAwait(false);
            return request.Answer;
        }

        internal static string Decode(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }
    }
}
