using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Common.Core.Helpers
{
    /// <summary>
    /// Photos from the gallery or the camera; null when the person cancels.
    /// </summary>
    public static class CameraService
    {
        public static async Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            await CrossMedia.Current.Initialize();
            return await CrossMedia.Current.PickPhotoAsync(options);
        }

        public static async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsCameraAvailable)
                return null;
            return await CrossMedia.Current.TakePhotoAsync(options);
        }
    }
}
