// Stand-in: PCLStorage (the key files kept in the device's local storage folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum FileAccess
    {
        Read,
        ReadAndWrite,
    }

    public interface IFile
    {
        string Name { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    /// <summary>
    /// Only file listing is offered here, while PCLStorage's IFolder also creates, gets and deletes
    /// files and folders.
    /// </summary>
    public interface IFolder
    {
        Task<IList<IFile>> GetFilesAsync();
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    /// <summary>
    /// Local storage is the folder "keys" beside the device's settings file.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        public static IFileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage => new DeviceFolder(Path.Combine(Path.GetDirectoryName(Stubs.DeviceSeam.SettingsPath), "keys"));

        class DeviceFolder : IFolder
        {
            readonly string path;

            public DeviceFolder(string path) => this.path = path;

            public Task<IList<IFile>> GetFilesAsync()
            {
                Directory.CreateDirectory(path);
                IList<IFile> files = Directory.GetFiles(path).OrderBy(f => f).Select(f => (IFile)new DeviceFile(f)).ToList();
                return Task.FromResult(files);
            }
        }

        class DeviceFile : IFile
        {
            readonly string path;

            public DeviceFile(string path) => this.path = path;

            public string Name => Path.GetFileName(path);

            public Task<Stream> OpenAsync(FileAccess fileAccess) =>
                Task.FromResult<Stream>(fileAccess == FileAccess.Read ? File.OpenRead(path) : File.Open(path, FileMode.OpenOrCreate));
        }
    }
}
