// Stand-in: the phone — the console: `Device [belralio] [--url http://127.0.0.1:5080] [--data <folder>]` starts the app,
// prints its screen, and takes one input a line from stdin (see Help); EOF or `quit` ends it.
namespace Device
{
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;

    public static partial class Program
    {
        const string Help =
            "tap N|text, type N|text words, enter [N|text], pick N|text choice, scroll N|row, pull N|row, menu, back, up, tab title, answer text, cancel, " +
            "scan code [QR_CODE|CODE_128|EAN_13|EAN_8], network on|off, push json, notification text, open url, printer name mac, screen, log, quit";

        /// <summary>How each app starts, by name ("mobility", "belralio"); filled in by Wire.</summary>
        public static Dictionary<string, Func<Application>> Launchers { get; } = new Dictionary<string, Func<Application>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Connects the started phone to the app's side (Phone.OnPush, Phone.OnOpenLink); set by Wire.</summary>
        public static Action<Phone> Attach { get; set; }

        /// <summary>Fills Launchers and Attach; written in a separate file.</summary>
        static partial void Wire();

        public static int Main(string[] args)
        {
            Wire();
            string app = "mobility", url = null, data = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--url" && i + 1 < args.Length)
                    url = args[++i];
                else if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
                else
                    app = args[i];
            }
            if (!Launchers.TryGetValue(app, out var launch))
            {
                Console.Error.WriteLine("The start of '" + app + "' is not wired yet (Program.Launchers).");
                return 1;
            }
            var phone = Phone.Start(launch, url, data);
            Attach?.Invoke(phone);
            Console.WriteLine(phone.Screen());
            Console.WriteLine("(" + Help + ")");
            string input;
            while ((input = Console.ReadLine()) != null)
            {
                input = input.Trim();
                if (input.Length == 0)
                    continue;
                var space = input.IndexOf(' ');
                var command = (space < 0 ? input : input.Substring(0, space)).ToLowerInvariant();
                var rest = space < 0 ? "" : input.Substring(space + 1).Trim();
                if (command == "quit")
                    break;
                try
                {
                    Console.WriteLine(Run(phone, command, rest));
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
            }
            // The app finishes what it is doing before the phone's program ends, so its preferences are on disk.
            phone.WaitIdle();
            return 0;
        }

        static string Run(Phone phone, string command, string rest)
        {
            var (first, second) = Split(rest);
            switch (command)
            {
                case "tap": return phone.Tap(rest);
                case "type": return phone.Type(first, second);
                case "enter": return phone.Enter(rest.Length == 0 ? null : rest);
                case "pick": return phone.Pick(first, second);
                case "scroll": return phone.Scroll(rest);
                case "pull": return phone.Pull(rest);
                case "menu": return phone.Menu();
                case "back": return phone.Back();
                case "up": return phone.Up();
                case "tab": return phone.Tab(rest);
                case "answer": return phone.Answer(rest);
                case "cancel": return phone.Cancel();
                case "scan":
                    var format = Array.Find(Enum.GetNames(typeof(ZXing.BarcodeFormat)), name => name.Equals(second, StringComparison.OrdinalIgnoreCase));
                    return format == null ? phone.Scan(rest) : phone.Scan(first, (ZXing.BarcodeFormat)Enum.Parse(typeof(ZXing.BarcodeFormat), format));
                case "network": return phone.Network(rest.Equals("on", StringComparison.OrdinalIgnoreCase));
                case "push": return phone.Push(rest);
                case "notification": return phone.TapNotification(rest);
                case "open": return phone.OpenLink(rest);
                case "printer":
                    phone.Printer(first, second);
                    return phone.Screen();
                case "screen": return phone.Screen();
                case "log": return string.Join(Environment.NewLine, phone.Log);
                default: return "! unknown command; commands: " + Help;
            }
        }

        /// <summary>Splits off the first word, or a "quoted target", from the rest.</summary>
        static (string, string) Split(string text)
        {
            if (text.StartsWith("\""))
            {
                var end = text.IndexOf('"', 1);
                if (end > 0)
                    return (text.Substring(1, end - 1), text.Substring(end + 1).Trim());
            }
            var space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), text.Substring(space + 1).Trim());
        }
    }
}
