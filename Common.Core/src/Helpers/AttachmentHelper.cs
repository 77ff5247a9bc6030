using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Common.Core.Model;
using Common.Core.View;
using Common.Core.ViewModel;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Common.Core.Helpers
{
    public static class AttachmentHelper
    {
        /// <summary>
        /// Saves the file into the temporary folder and shows it: images and PDF in the app's viewers (modal pages
        /// that close with Done), anything
        /// else at its server address. A failed fetch shows its error.
        /// </summary>
        public static async Task Open(AttachmentTempFile file)
        {
            if (file == null || !file.Success || file.Data == null)
            {
                ApplicationBase.Current.ShowToast(file?.ErrorMessage);
                return;
            }
            var folder = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
            var path = await FileHelper.Create(Path.GetFileName(file.FileName), new MemoryStream(file.Data), folder);
            switch ((file.FileExt ?? string.Empty).ToUpperInvariant())
            {
                case "JPG":
                case "JPEG":
                case "PNG":
                    await currentNavigation().PushModalAsync(new ImageViewerPage(file.FileName, path).WithinNavigationPage());
                    break;
                case "PDF":
                    await currentNavigation().PushModalAsync(new PdfViewerPage(file.FileName, path).WithinNavigationPage());
                    break;
                default:
                    Device.OpenUri(new Uri(file.Url));
                    break;
            }
        }

        /// <summary>
        /// Attaches the file to the record keyValue of the table sourceCode; mediaType tells what the file is
        /// ("IMAGE", or empty).
        /// </summary>
        public static Task<bool> Upload(string sourceCode, string keyValue, string path, string mediaType) =>
            upload(path, content =>
            {
                content.Add(new StringContent(sourceCode ?? string.Empty), "tableName");
                content.Add(new StringContent(keyValue ?? string.Empty), "keyValue");
                content.Add(new StringContent(mediaType ?? string.Empty), "mediaType");
            });

        /// <summary>
        /// Sends a photo for the server to read its text.
        /// </summary>
        public static Task<bool> UploadForOcrRecognizeText(string path) =>
            upload(path, content => content.Add(new StringContent("true"), "recognizeText"));

        static async Task<bool> upload(string path, Action<MultipartFormDataContent> addFields)
        {
            try
            {
                using (var content = new MultipartFormDataContent())
                {
                    content.Add(new StringContent(Settings.Ticket ?? string.Empty), "Ticket");
                    addFields(content);
                    content.Add(new ByteArrayContent(File.ReadAllBytes(path)), "file", Path.GetFileName(path));
                    var response = await HttpClientHelper.GetHttpClient(true).PostAsync(WebServiceHelper.GetUrl("UploadFile"), content);
                    var reply = JsonConvert.DeserializeObject<RequestResult>(await response.Content.ReadAsStringAsync());
                    if (reply == null || !reply.Success)
                        ApplicationBase.Current.ShowToast(reply?.ErrorMessage);
                    return reply != null && reply.Success;
                }
            }
            catch (Exception e)
            {
                ApplicationBase.TrackException(e);
                return false;
            }
        }

        static INavigation currentNavigation()
        {
            var page = Application.Current.MainPage;
            return page is MasterDetailPage masterDetail ? masterDetail.Detail.Navigation : page.Navigation;
        }
    }
}
