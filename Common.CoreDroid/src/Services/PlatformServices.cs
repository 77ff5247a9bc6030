/*
 * Supplies the Android side of interfaces that the shared code resolves through DependencyService.
 * Register must run before those lookups, and DependencyService then creates each registered class
 * on request. Each implementation is a thin wrapper over one .NET or Android call: network
 * adapters, the entry assembly's version, the temp folder, file deletion, thread culture and a
 * tone generator.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.ZplPrinting;
using Plugin.Bluetooth;
using Plugin.Bluetooth.Abstractions;
using Xamarin.Forms;

namespace Common.CoreDroid
{
    /// <summary>
    /// The platform services that the shared code fetches with DependencyService.
    /// </summary>
    public static class PlatformServices
    {
        public static void Register()
        {
            DependencyService.Register<ISqLite, Helpers.SqLite>();
            DependencyService.Register<IBluetoothService, BluetoothService>();
            DependencyService.Register<IMacAddressProvider, MacAddressProvider>();
            DependencyService.Register<IVersionProvider, VersionProvider>();
            DependencyService.Register<IFileSystemHelper, FileSystemHelper>();
            DependencyService.Register<IFileDeleter, FileDeleter>();
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<IScanSound, ScanSound>();
        }
    }

    public class BluetoothService : IBluetoothService
    {
        public IBluetooth GetBluetooth() => CrossBluetooth.Current;
    }

    /// <summary>
    /// The address of the first network adapter that has one.
    /// </summary>
    public class MacAddressProvider : IMacAddressProvider
    {
        public string MacAddress
        {
            get
            {
                // Loopback adapters and addresses that are not six bytes long are skipped, and six
                // zero bytes are used when none is left. Each byte prints as two upper-case hex
                // digits, so bytes 10 and 27 start the text as "0A:1B".
                var bytes = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                    .FirstOrDefault(b => b.Length == 6) ?? new byte[6];
                return string.Join(":", bytes.Select(b => b.ToString("X2")));
            }
        }
    }

    public class VersionProvider : IVersionProvider
    {
        /// <summary>
        /// The version is read anew on every access. When there is no entry assembly, the version
        /// of the assembly that holds this class is used.
        /// </summary>
        static Version version => (Assembly.GetEntryAssembly() ?? typeof(VersionProvider).Assembly).GetName().Version;

        public string VersionName => $"{version.Major}.{version.Minor}.{version.Build}";

        public string AssemblyCode => version.Revision.ToString();
    }

    /// <summary>
    /// Temporary files go into the app's cache folder.
    /// </summary>
    public class FileSystemHelper : IFileSystemHelper
    {
        public Task<string> GetTempFolderPath()
        {
            // The folder is named by the app's AppId, or "app" when there is no current
            // application or AppId. CreateDirectory does nothing when the folder already exists.
            var folder = Path.Combine(Path.GetTempPath(), ApplicationBase.Current?.AppId ?? "app");
            Directory.CreateDirectory(folder);
            return Task.FromResult(folder);
        }
    }

    public class FileDeleter : IFileDeleter
    {
        /// <summary>
        /// File.Delete does not throw for a missing file; it throws only for a missing folder or a
        /// file in use.
        /// </summary>
        public void DeleteFile(string path) => File.Delete(path);
    }

    public class Localize : ILocalize
    {
        public void SetLocale(string culture)
        {
            // Only the calling thread changes culture, and an unknown culture name throws
            // CultureNotFoundException.
            var info = new CultureInfo(culture);
            Thread.CurrentThread.CurrentCulture = info;
            Thread.CurrentThread.CurrentUICulture = info;
        }
    }

    public class ScanSound : IScanSound
    {
        public void Play() => new Android.Media.ToneGenerator(Android.Media.Stream.Notification, 100).StartTone(Android.Media.Tone.PropBeep, 150);
    }
}
