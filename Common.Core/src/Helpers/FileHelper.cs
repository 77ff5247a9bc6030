using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Writes the stream to the folder under the name and returns the file's path.
        /// </summary>
        public static async Task<string> Create(string name, Stream stream, string folder)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            using (var file = File.Create(path))
                await stream.CopyToAsync(file);
            return path;
        }

        public static Task<byte[]> GetFileData(string path) => Task.FromResult(File.ReadAllBytes(path));

        public static Task<bool> IsExist(string path) => Task.FromResult(File.Exists(path));
    }

    public static class FileDownloader
    {
        /// <summary>
        /// Saves the file at the address into the folder; returns its path, or an empty string when the
        /// download fails (and, unless keepPartial, nothing is left behind).
        /// </summary>
        public static async Task<string> DownloadFile(string folder, string fileName, string url, bool keepPartial)
        {
            var path = Path.Combine(folder, fileName);
            try
            {
                var bytes = await HttpClientHelper.GetHttpClient(true).GetByteArrayAsync(url);
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(path, bytes);
                return path;
            }
            catch (HttpRequestException)
            {
                if (!keepPartial && File.Exists(path))
                    File.Delete(path);
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// The platform's folders; registered on the platform side.
    /// </summary>
    public interface IFileSystemHelper
    {
        Task<string> GetTempFolderPath();
    }

    public interface IFileDeleter
    {
        void DeleteFile(string path);
    }

    public static class InitHelper
    {
        /// <summary>
        /// Makes sure the device's temporary folder exists before pages save files into it.
        /// </summary>
        public static async Task Init()
        {
            var folder = await Xamarin.Forms.DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
            Directory.CreateDirectory(folder);
        }
    }

    /// <summary>
    /// Payload actions shared by the apps.
    /// </summary>
    public class Actions
    {
        public const string OpenUrl = "OpenUrl";
    }
}
