using System;
using System.Net.Http;

namespace Common.Core.Helpers
{
    public static class HttpClientHelper
    {
        /// <summary>
        /// A new client for each request, so header changes by one caller reach no other; the long
        /// timeout is for file transfers.
        /// </summary>
        public static HttpClient GetHttpClient(bool longTimeout) =>
            new HttpClient { Timeout = longTimeout ? TimeSpan.FromMinutes(5) : TimeSpan.FromSeconds(30) };
    }
}
