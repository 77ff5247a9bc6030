// Stand-in: the phone — starts the app on the headless platform, keeps its open dialog and notices, and waits for it to settle.
namespace Device
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Plugin.Settings;
    using Stubs;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    /// <summary>The phone the app runs on: its screen as text and the inputs a finger gives.</summary>
    public partial class Phone
    {
        // Longer than the short delays pages wait before their first load (100 ms), with room for a busy machine.
        const int QuietMilliseconds = 250;
        const int RecentNotices = 10;

        static Phone current;

        readonly HeadlessPlatform platform;
        readonly object gate = new object();
        readonly List<OpenDialog> dialogs = new List<OpenDialog>();
        readonly List<string> notices = new List<string>();
        readonly List<string> fresh = new List<string>();
        readonly List<string> log = new List<string>();

        Phone(HeadlessPlatform platform)
        {
            this.platform = platform;
        }

        /// <summary>Called on the main thread with the push's JSON; wired to the Android side.</summary>
        public Action<string> OnPush { get; set; }

        /// <summary>Called on the main thread with a link opened on the phone; wired to the Android side.</summary>
        public Action<string> OnOpenLink { get; set; }

        /// <summary>The latest notices (toasts, errors, loading, share, SMS, browser, labels ...), oldest first.</summary>
        public IReadOnlyList<string> Notices
        {
            get { lock (gate) return notices.ToArray(); }
        }

        /// <summary>Everything shown, asked, answered and put in, oldest first.</summary>
        public IReadOnlyList<string> Log
        {
            get { lock (gate) return log.ToArray(); }
        }

        /// <summary>The open dialog as shown on the screen; null when none is open.</summary>
        public string Dialog
        {
            get { lock (gate) return dialogs.Count == 0 ? null : dialogs[0].Text; }
        }

        /// <summary>
        /// Turns the phone on and starts the app: launch runs on the main thread and returns the application to start,
        /// or null when it started the application itself (as Android's LoadApplication does).
        /// </summary>
        public static Phone Start(Func<Application> launch, string serverUrl = null, string dataFolder = null)
        {
            var platform = HeadlessPlatform.Install();
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            HttpWatch.Install();
            dataFolder = dataFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".device");
            Directory.CreateDirectory(dataFolder);
            DeviceSeam.SettingsPath = Path.Combine(dataFolder, "settings.json");
            if (serverUrl != null)
                CrossSettings.Current.AddOrUpdateValue("Url", serverUrl);

            current?.Detach();
            DropOldPages();
            var phone = new Phone(platform);
            current = phone;
            phone.Attach();
            platform.Invoke(() =>
            {
                launch()?.SendStart();
                // As Android's new platform for a new main page: the pages shown modally over the old one go.
                Application.Current.PropertyChanging += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                    {
                        var proxy = ((Application)sender).NavigationProxy;
                        foreach (var modal in proxy.ModalStack)
                            modal.Parent = null;
                        proxy.Inner = new NavigationProxy();
                        proxy.Inner = null;
                    }
                };
                // As Android does when a modal page closes: the page below is told at once that it shows again.
                Application.Current.ModalPopped += (sender, e) => phone.Sync();
                return 0;
            });
            return phone;
        }

        /// <summary>
        /// A start is a fresh process: the pages (and their hierarchy helpers) and the live-push services of an app
        /// started before hear no more messages; the other process-wide services keep theirs.
        /// </summary>
        public static void DropOldPages()
        {
            var center = MessagingCenter.Instance;
            var all = (System.Collections.IDictionary)center.GetType().GetField("_subscriptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(center);
            foreach (System.Collections.IList subscriptions in all.Values)
            {
                for (int i = subscriptions.Count - 1; i >= 0; i--)
                {
                    var subscriber = ((WeakReference)subscriptions[i].GetType().GetProperty("Subscriber").GetValue(subscriptions[i])).Target;
                    var name = subscriber?.GetType().FullName;
                    if (subscriber is Element || name == "Wms.View.HierarchyNavigation" || name == "SignalR.Core.Services.SignalServices")
                        subscriptions.RemoveAt(i);
                }
            }
        }

        /// <summary>Waits until the main thread and the app's requests have been quiet for a moment; false on timeout.</summary>
        public bool WaitIdle(int timeoutMilliseconds = 10000)
        {
            var clock = Stopwatch.StartNew();
            long seen = -1;
            long quietFrom = 0;
            while (clock.ElapsedMilliseconds < timeoutMilliseconds)
            {
                var now = platform.Activity;
                if (!platform.IsIdle || HttpWatch.InFlight > 0 || now != seen)
                {
                    seen = now;
                    quietFrom = clock.ElapsedMilliseconds;
                }
                else if (clock.ElapsedMilliseconds - quietFrom >= QuietMilliseconds)
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>The camera reads a code, a QR code unless another format is named.</summary>
        public string Scan(string code, ZXing.BarcodeFormat format = ZXing.BarcodeFormat.QR_CODE)
        {
            Record("> scan " + code + " " + format);
            if (!DeviceSeam.Scan(code, format))
                Notice("scan: no open scanner reads it");
            return Screen();
        }

        /// <summary>The phone's network switch.</summary>
        public string Network(bool on)
        {
            Record("> network " + (on ? "on" : "off"));
            OnMain(() => DeviceSeam.NetworkOn = on);
            return Screen();
        }

        /// <summary>A push arrives (OnPush).</summary>
        public string Push(string json)
        {
            Record("> push " + json);
            var push = OnPush ?? throw new InvalidOperationException("Push is not wired: set Phone.OnPush.");
            OnMain(() => push(json));
            return Screen();
        }

        /// <summary>A link is opened with the app (OnOpenLink).</summary>
        public string OpenLink(string url)
        {
            Record("> open " + url);
            var open = OnOpenLink ?? throw new InvalidOperationException("Links are not wired: set Phone.OnOpenLink.");
            OnMain(() => open(url));
            return Screen();
        }

        /// <summary>Pairs a Bluetooth label printer with the phone.</summary>
        public DevicePrinter Printer(string name, string mac)
        {
            var printer = new DevicePrinter { Name = name, Address = mac };
            lock (DeviceSeam.Printers)
            {
                DeviceSeam.Printers.Add(printer);
            }
            Record("> printer " + name + " " + mac);
            return printer;
        }

        void OnMain(Action action)
        {
            platform.Invoke(() =>
            {
                action();
                return 0;
            });
        }

        void Attach()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Open(new OpenDialog
            {
                Kind = "alert",
                Title = args.Title,
                Message = args.Message,
                Options = new[] { args.Accept, args.Cancel }.Where(o => o != null).ToArray(),
                Complete = answer => args.SetResult(answer != null && answer == args.Accept),
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Open(new OpenDialog
            {
                Kind = "action sheet",
                Title = args.Title,
                Options = (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).Where(o => o != null).ToArray(),
                Complete = answer => args.SetResult(answer ?? args.Cancel),
            }));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Open(new OpenDialog
            {
                Kind = "prompt",
                Title = args.Title,
                Message = args.Message + (string.IsNullOrEmpty(args.Placeholder) ? "" : " (" + args.Placeholder + ")"),
                Options = new[] { args.Accept, args.Cancel }.Where(o => o != null).ToArray(),
                FreeText = true,
                Complete = answer => args.SetResult(answer),
            }));
            DeviceSeam.Screen = OnRequest;
            platform.UriOpened += OnUri;
        }

        void Detach()
        {
            // The old app goes away, as when its activity ends: its pages disappear and its main page lets go of its
            // messages, as the app does when it replaces its main page.
            OnMain(() =>
            {
                foreach (var page in appeared.Reverse().ToList())
                    page.SendDisappearing();
                appeared.Clear();
                (Application.Current?.MainPage as Common.Core.ViewModel.ISubscriber)?.UnsubscribeFromMessages();
            });
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            DeviceSeam.Screen = null;
            platform.UriOpened -= OnUri;
        }

        void OnUri(Uri uri) => Notice("browser: " + uri);

        /// <summary>The seam's requests: questions become dialogs, the rest notices.</summary>
        Task<string> OnRequest(DeviceRequest request)
        {
            var kind = Words(request.Kind.ToString());
            if (!request.IsQuestion)
            {
                var text = OneLine(request.Text);
                Notice(kind + (string.IsNullOrEmpty(request.Title) ? "" : " [" + request.Title + "]") + (string.IsNullOrEmpty(text) ? "" : ": " + text));
                return Task.FromResult<string>(null);
            }
            var answered = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var freeText = request.Options == null || request.Options.Length == 0;
            Open(new OpenDialog
            {
                Kind = kind,
                Title = request.Title,
                Message = request.Text + (freeText ? " (answer with the " + (request.Kind == DeviceRequestKind.SignIn ? "token" : "file path") + ", or cancel)" : ""),
                Options = request.Options ?? new string[0],
                FreeText = freeText,
                Complete = answer => answered.TrySetResult(answer),
            });
            return answered.Task;
        }

        void Open(OpenDialog dialog)
        {
            lock (gate)
            {
                dialogs.Add(dialog);
                log.Add("dialog: " + dialog.Text);
            }
        }

        internal void Notice(string text)
        {
            lock (gate)
            {
                notices.Add(text);
                if (notices.Count > RecentNotices)
                    notices.RemoveAt(0);
                fresh.Add(text);
                if (fresh.Count > RecentNotices)
                    fresh.RemoveAt(0);
                log.Add(text);
            }
        }

        void Record(string text)
        {
            lock (gate)
            {
                log.Add(text);
            }
        }

        static string Words(string name)
        {
            var text = new StringBuilder();
            foreach (var c in name)
            {
                if (char.IsUpper(c) && text.Length > 0)
                    text.Append(' ');
                text.Append(char.ToLowerInvariant(c));
            }
            return text.ToString();
        }

        static string OneLine(string text) =>
            text == null ? null : string.Join(" / ", text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries)).Trim();

        sealed class OpenDialog
        {
            public string Kind;
            public string Title;
            public string Message;
            public string[] Options;
            public bool FreeText;
            public Action<string> Complete;

            public string Text =>
                Kind + (string.IsNullOrEmpty(Title) ? "" : " \"" + Title + "\"") + ":" +
                (string.IsNullOrEmpty(Message) ? "" : " " + Message) +
                string.Concat(Options.Select(o => " [" + o + "]"));
        }

        /// <summary>Counts the app's HTTP requests in flight (the live push connection aside), so that a screen waits for them.</summary>
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            static readonly ConcurrentDictionary<HttpRequestMessage, bool> requests = new ConcurrentDictionary<HttpRequestMessage, bool>();
            static int installed;

            public static int InFlight => requests.Count;

            public static void Install()
            {
                if (Interlocked.Exchange(ref installed, 1) == 0)
                    DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            }

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (!(e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value) is HttpRequestMessage request))
                    return;
                if (e.Key.EndsWith(".Start", StringComparison.Ordinal))
                {
                    if (request.RequestUri?.AbsolutePath.IndexOf("/signalr", StringComparison.OrdinalIgnoreCase) < 0)
                        requests.TryAdd(request, true);
                }
                else if (e.Key.EndsWith(".Stop", StringComparison.Ordinal))
                {
                    requests.TryRemove(request, out _);
                }
            }

            public void OnCompleted() { }

            public void OnError(Exception error) { }
        }
    }
}
