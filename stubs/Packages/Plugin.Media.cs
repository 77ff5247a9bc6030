// Stand-in: Plugin.Media (camera and gallery: the file the person gives on the device).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Stubs;

namespace Plugin.Media.Abstractions
{
    /// <summary>Stored as an int in the app's preferences (Wms Settings.PhotoSize).</summary>
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
    }

    public enum CameraDevice
    {
        Rear,
        Front,
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions
    {
        public bool AllowCropping { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreVideoOptions
    {
    }

    /// <summary>A real file of the device.</summary>
    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();

        class DeviceMedia : IMedia
        {
            /// <summary>
            /// Fixed values here, while Plugin.Media checks the device, and its IsCameraAvailable
            /// can be false.
            /// </summary>
            public Task<bool> Initialize() => Task.FromResult(true);
            public bool IsCameraAvailable => true;

            /// <summary>
            /// The options are ignored, so there is no resizing, compression or cropping; the file
            /// comes back exactly as the device named it.
            /// </summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Take(DeviceRequestKind.TakePhoto, "Camera");
            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Take(DeviceRequestKind.PickPhoto, "Gallery");
            public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => Take(DeviceRequestKind.TakeVideo, "Video camera");

            /// <summary>The device answers with a file path; nothing given is a cancel (null).</summary>
            static async Task<MediaFile> Take(DeviceRequestKind kind, string title)
            {
                var path = await DeviceSeam.Ask(new DeviceRequest { Kind = kind, Title = title });
                return string.IsNullOrEmpty(path) ? null : new MediaFile(path);
            }
        }
    }
}
