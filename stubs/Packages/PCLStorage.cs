// Stand-in: PCLStorage (a key file of the device).
using System.IO;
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
}
