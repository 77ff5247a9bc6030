// Stand-in: Plugin.FilePicker (the file the person picks on the device).
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using Stubs;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
        public string FileName => Path.GetFileName(FilePath);
        public Stream GetStream() => File.OpenRead(FilePath);
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile();
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new DeviceFilePicker();

        class DeviceFilePicker : IFilePicker
        {
            /// <summary>The device answers with a file path; nothing given is a cancel (null).</summary>
            public async Task<FileData> PickFile()
            {
                var path = await DeviceSeam.Ask(new DeviceRequest { Kind = DeviceRequestKind.PickFile, Title = "Files" });
                return string.IsNullOrEmpty(path) ? null : new FileData(path);
            }
        }
    }
}
