/*
 * Talks to the web service with JSON POSTs. GetUrl derives each address from Settings.Url. Execute
 * wraps a method name, the ticket and the parameters into one body, passes it to Post and
 * deserializes the text that comes back. ExecuteNonQuery sends the same kind of body without
 * waiting. Post handles retries and failure reporting, and returns an empty string instead of
 * throwing. SendFile posts a multipart form instead and reads a SUCCESS/FILEID reply.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Common.Core.Converters;
using Common.Core.Helpers;
using Common.Core.Tools;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Common.Core
{
    /// <summary>
    /// Calls the web service the way ChangePasswordHelper does: POST {Url}/{endpoint} with a JSON body
    /// that carries the ticket, Accept-Language from Settings.Culture.
    /// </summary>
    public static class WebServiceHelper
    {
        /// <summary>
        /// Builds "{base}/{endpoint}?{query}&amp;pureJson=" from a base address that may carry a query.
        /// </summary>
        public static string GetUrl(string endpoint, string baseUrl = null)
        {
            // Only parts[0] and parts[1] are used, so any text after a second '?' is lost. For
            // example, "srv/api/?k=1" with "Execute" gives "srv/api/Execute?k=1&pureJson=", and
            // with no query it gives "srv/api/Execute?&pureJson=".
            var parts = (baseUrl ?? Settings.Url).Split('?');
            return string.Format("{0}/{1}?{2}&pureJson=", parts[0].TrimEnd('/'), endpoint, parts.Length > 1 ? parts[1] : string.Empty);
        }

        public static string GetSignalRUrl() => Settings.Url.Split('?')[0].TrimEnd('/') + "/signalr";

        public static async Task<T> Execute<T>(string method, object parameters, ExecuteParameters options = null)
        {
            options = options ?? new ExecuteParameters();
            var body = new { Method = method, Ticket = options.IsAnonymous ? null : Settings.Ticket, Parameters = parameters };
            var json = await Post(options.CustomUrl ?? GetUrl("Execute"), body, options.TryConnectCount);
            // Post returns an empty string both after failed tries and for an empty reply, and
            // both cases become default(T) here.
            if (string.IsNullOrEmpty(json))
                return default(T);
            // Text that is not valid JSON for T throws here, and Execute does not catch it.
            return JsonConvert.DeserializeObject<T>(json, new JsonDateTimeConverter());
        }

        public static void ExecuteNonQuery(string method, object parameters)
        {
            var body = new { Method = method, Ticket = Settings.Ticket, Parameters = parameters };
            // This call is not awaited: Post makes one try, the caller gets no result, and a
            // failure shows only through Post's own reporting.
            Task.Run(() => Post(GetUrl("ExecuteNonQuery"), body, 1));
        }

        /// <summary>
        /// Uploads a file and returns the name under which the server keeps it, or null.
        /// </summary>
        public static async Task<string> SendFile(string filePath)
        {
            try
            {
                using (var content = new MultipartFormDataContent())
                {
                    content.Add(new StringContent(Settings.Ticket ?? string.Empty), "Ticket");
                    content.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "file", Path.GetFileName(filePath));
                    var response = await HttpClientHelper.GetHttpClient(true).PostAsync(GetUrl("UploadFile"), content);
                    // The HTTP status is not checked, so a non-JSON error reply throws here and
                    // the catch below returns null.
                    var reply = JsonConvert.DeserializeObject<FileReply>(await response.Content.ReadAsStringAsync());
                    return reply != null && reply.Success ? reply.FileId : null;
                }
            }
            catch (Exception e)
            {
                ApplicationBase.TrackException(e);
                return null;
            }
        }

        public static async Task<T> GetSafe<T>(Task<T> task, bool trackException)
        {
            try
            {
                return await task;
            }
            catch (Exception e)
            {
                if (trackException)
                    ApplicationBase.TrackException(e);
                return default(T);
            }
        }

        /// <summary>
        /// Posts the body and returns the reply text; an empty string after the tries fail. A failure
        /// is announced with WebServiceExceptionOccured.
        /// </summary>
        public static async Task<string> Post(string url, object body, int tries = 3)
        {
            Exception failure = null;
            for (var i = 0; i < Math.Max(tries, 1); i++)
            {
                try
                {
                    // A new request is built for each try, since HttpClient will not send the same
                    // HttpRequestMessage twice.
                    var request = new HttpRequestMessage(HttpMethod.Post, url);
                    request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(Settings.Culture));
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    var client = HttpClientHelper.GetHttpClient(false);
                    var response = await client.SendAsync(request);
                    var text = await response.Content.ReadAsStringAsync();
                    // If a 401 body is not JSON, DeserializeObject throws a non-WebException
                    // instead, so the retries go on.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        throw new WebException(JsonConvert.DeserializeObject<Model.RequestResult>(text)?.ErrorMessage ?? text);
                    // Any non-empty body is returned whatever its status. An empty body moves on
                    // to the next try without counting as a failure, so a run of only empty
                    // replies ends with no report.
                    if (!string.IsNullOrEmpty(text))
                        return text;
                }
                catch (Exception e)
                {
                    // Only the last exception is kept. With tries = 3, two errors followed by a
                    // reply report nothing, while three errors report the third.
                    failure = e;
                    // A WebException, such as the one made for a 401, stops the tries at once.
                    if (e is WebException)
                        break;
                }
            }
            if (failure != null)
            {
                ApplicationBase.TrackException(failure);
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(ApplicationBase.Current, Messages.WebServiceExceptionOccured));
            }
            return string.Empty;
        }

        class FileReply
        {
            [JsonProperty("SUCCESS")]
            public bool Success { get; set; }

            [JsonProperty("FILEID")]
            public string FileId { get; set; }
        }
    }
}
