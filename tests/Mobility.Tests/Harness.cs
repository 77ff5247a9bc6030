namespace Mobility.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using Device;
    using Microsoft.AspNetCore.Builder;
    using Server;
    using Xunit;

    /// <summary>
    /// Tests that run the app on the phone share it, so they run one after another.
    /// </summary>
    [CollectionDefinition("phone", DisableParallelization = true)]
    public class PhoneCollection
    {
    }

    /// <summary>
    /// One test's world: a fresh stand-in server on a free loopback port and a phone with empty
    /// preferences, on which the app starts the way Android starts it.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        readonly WebApplication server;

        protected PhoneTest()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = ServerHost.Build(new[] { "--urls", $"http://127.0.0.1:{port}" });
            server.StartAsync().GetAwaiter().GetResult();
            Url = $"http://127.0.0.1:{port}/ws";
            Store = ServerHost.StoreOf(server);
            DataFolder = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
            // The phone's personal folder (the app's database lives there) is this test's own.
            Directory.CreateDirectory(DataFolder);
            Stubs.DeviceSeam.Calendars.Clear();
            Stubs.DeviceSeam.CalendarEvents.Clear();
            Environment.SetEnvironmentVariable("HOME", DataFolder);
        }

        protected string Url { get; }

        protected Store Store { get; }

        protected string DataFolder { get; }

        protected Phone Phone { get; private set; }

        /// <summary>
        /// Starts Mobility through its Android head, or Belralio through the phone's base activity.
        /// </summary>
        protected string Start(string app = "mobility", bool presetUrl = true)
        {
            // A start is a new process: the live-push services of an earlier app (which hold that app
            // and its pages) are gone, and so are its pages' and services' message subscriptions, before
            // the network switch below tells the old app that the network is on.
            var services = typeof(SignalR.Core.Services.SignalServices).GetField("ServicesCache", BindingFlags.NonPublic | BindingFlags.Static);
            ((System.Collections.IDictionary)services.GetValue(null)).Clear();
            Phone.DropOldPages();
            typeof(Common.Core.Tools.NavigationExtensions).GetField("_isLocked", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // The secure gateway's tunnels end with the process that opened them.
            var tunnels = (System.Collections.IDictionary)typeof(Common.EUSign.SignatureManager).GetField("tunnels", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (TcpListener tunnel in tunnels.Values)
                tunnel.Stop();
            tunnels.Clear();
            Stubs.DeviceSeam.NetworkOn = true;
            Stubs.DeviceSeam.Printers.Clear();
            Common.ZplPrinting.Helpers.Settings.ActiveBlueToothDevice = null;
            Common.ZplPrinting.Helpers.Settings.BtConnection = null;
            foreach (var cache in new[] { "_maximazedMenuList", "_downloadedIconPaths" })
                typeof(Wms.Helpers.Settings).GetField(cache, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(Belralio.View.MainPage).GetField("_remindersSynchronized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            var head = app == "mobility" ? Assembly.Load("MobilePlatform.Droid") : typeof(BelralioActivity).Assembly;
            Phone = Phone.Start(() => AndroidStart.Launch(head), presetUrl ? Url : null, DataFolder);
            AndroidStart.Attach(Phone);
            return Phone.Screen();
        }

        /// <summary>
        /// The number of the first line of the screen (nested ones too) that holds the text, to tap or type into;
        /// with after, the first such line after the first line holding after.
        /// </summary>
        protected string Line(string text, string after = null)
        {
            var seen = after == null;
            foreach (var line in Phone.Screen().Split('\n').Select(l => l.TrimStart()))
            {
                if (!seen)
                    seen = line.Contains(after);
                else if (line.StartsWith("[") && line.Contains(text))
                    return line.Substring(1, line.IndexOf(']') - 1);
            }
            throw new InvalidOperationException("No line holds " + text);
        }

        /// <summary>Mobility started and signed in as ivan: the main page.</summary>
        protected string SignInToMobility()
        {
            Start();
            Phone.Type("LoginEntry", "ivan");
            Phone.Type("PasswordEntry", "ivan123");
            return Phone.Tap("AuthButton");
        }

        /// <summary>Runs the action on the app's main thread, as a caller inside the app would, and lets the app settle.</summary>
        protected void OnMain(Action action)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
            Phone.WaitIdle();
        }

        public void Dispose()
        {
            server.StopAsync().GetAwaiter().GetResult();
        }
    }
}
