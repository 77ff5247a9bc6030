// Stand-in: the phone — its Xamarin.Forms platform. Installs headless platform services (Android runtime,
// phone idiom, a main-thread queue) so that the app's pages and services run without a real device.
namespace Device
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Net.Http;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public class HeadlessPlatform : IPlatformServices
    {
        static readonly object Gate = new object();
        static HeadlessPlatform installed;
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread mainThread;
        int pending;
        long activity;

        HeadlessPlatform()
        {
            mainThread = new Thread(() =>
            {
                // As on Android, awaits on the main thread come back to it.
                SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    // An exception is written to standard error and the loop goes on, whereas on
                    // Android an unhandled exception on the main thread ends the app.
                    try { action(); }
                    catch (Exception e) { Console.Error.WriteLine("main thread: " + e); }
                    finally
                    {
                        Interlocked.Increment(ref activity);
                        Interlocked.Decrement(ref pending);
                    }
                }
            }) { IsBackground = true, Name = "main" };
            mainThread.Start();
        }

        /// <summary>Installs the platform once; later calls return the same one.</summary>
        public static HeadlessPlatform Install()
        {
            lock (Gate)
            {
                if (installed != null) return installed;
                installed = new HeadlessPlatform();
                Xamarin.Forms.Device.PlatformServices = installed;
                Xamarin.Forms.Device.Info = new PhoneInfo();
                Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                return installed;
            }
        }

        /// <summary>The links the app opened in the phone's browser.</summary>
        public ConcurrentQueue<Uri> OpenedUris { get; } = new ConcurrentQueue<Uri>();

        /// <summary>Raised when the app opens a link in the phone's browser.</summary>
        public event Action<Uri> UriOpened;

        /// <summary>No work is queued or running on the main thread.</summary>
        public bool IsIdle => Volatile.Read(ref pending) == 0;

        /// <summary>Counts the main thread's finished work items; unchanged while it is quiet.</summary>
        public long Activity => Interlocked.Read(ref activity);

        /// <summary>Runs an action on the main thread and waits for it.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (!IsInvokeRequired) return func();
            var done = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
            return done.Task.GetAwaiter().GetResult();
        }

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

        /// <summary>
        /// Always Light here, whatever theme Android's platform would read from the system.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Xamarin.Forms.Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var bytes = await client.GetByteArrayAsync(uri, cancellationToken);
                return new MemoryStream(bytes);
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new Storage(Path.Combine(Path.GetTempPath(), "device-store"));

        /// <summary>
        /// The app's private storage (Forms keeps its image cache there): a folder of the machine.
        /// </summary>
        class Storage : IIsolatedStorageFile
        {
            readonly string root;

            public Storage(string root) => this.root = root;

            string full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(full(path)));
                return Task.FromResult<Stream>(new FileStream(full(path), mode, access, share));
            }
        }

        public void OpenUriAction(Uri uri)
        {
            // Nothing is opened: the link is only recorded and announced, whereas Android's
            // platform would start a browser for it.
            OpenedUris.Enqueue(uri);
            UriOpened?.Invoke(uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // Ticks come every interval however long the callback takes, and a tick already queued
            // can run the callback again after it returned false. Android's platform schedules the
            // next tick only after the callback returns true.
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() { }

        /// <summary>
        /// Returns a fixed 100 by 20 whatever the view and constraints, whereas Android measures
        /// the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 20));

        class MainThreadContext : SynchronizationContext
        {
            readonly HeadlessPlatform platform;

            public MainThreadContext(HeadlessPlatform platform)
            {
                this.platform = platform;
            }

            public override void Post(SendOrPostCallback d, object state) => platform.BeginInvokeOnMainThread(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => platform.Invoke(() => { d(state); return 0; });

            public override SynchronizationContext CreateCopy() => this;
        }

        class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class TimerTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() =>
                timer = new Timer(_ => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
