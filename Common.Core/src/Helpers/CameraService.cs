using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Common.Core.Helpers
{
    /// <summary>
    /// The device's camera and gallery; each call gives the file taken or picked, or null when there is none.
    /// </summary>
    public static class CameraService
    {
        public static async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            await CrossMedia.Current.Initialize();
            return CrossMedia.Current.IsCameraAvailable ? await CrossMedia.Current.TakePhotoAsync(options) : null;
        }

        public static async Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            await CrossMedia.Current.Initialize();
            return CrossMedia.Current.IsCameraAvailable ? await CrossMedia.Current.TakeVideoAsync(options) : null;
        }

        public static async Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            await CrossMedia.Current.Initialize();
            return await CrossMedia.Current.PickPhotoAsync(options);
        }
    }
}
