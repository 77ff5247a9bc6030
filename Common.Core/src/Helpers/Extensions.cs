using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Properties;

namespace Common.Core.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Shows the loading indicator on the device while the task runs.
        /// </summary>
        public static async Task<T> ExecuteWithLoading<T>(this Task<T> task, string message = null)
        {
            var loading = UserDialogs.Instance.Loading(string.IsNullOrEmpty(message) ? Resources.Loading : message);
            try
            {
                return await task;
            }
            finally
            {
                loading.Hide();
            }
        }

        public static async Task ExecuteWithLoading(this Task task, string message = null)
        {
            var loading = UserDialogs.Instance.Loading(string.IsNullOrEmpty(message) ? Resources.Loading : message);
            try
            {
                await task;
            }
            finally
            {
                loading.Hide();
            }
        }

        static string serverBase => Settings.Url.Split('?')[0].TrimEnd('/');

        /// <summary>
        /// The address of a file the server keeps (an icon, an avatar, an attachment); an empty code or
        /// a full address comes back as it is.
        /// </summary>
        public static string GetContentFileUrl(this string fileCode)
        {
            if (string.IsNullOrEmpty(fileCode) || Uri.IsWellFormedUriString(fileCode, UriKind.Absolute))
                return fileCode;
            return $"{serverBase}/Files/{Uri.EscapeDataString(fileCode)}";
        }

        public static string GetFileUrl(this string fileName) => GetContentFileUrl(fileName);

        /// <summary>
        /// The address of a server widget, signed with the ticket.
        /// </summary>
        public static string GetWidgetUrl(this string widgetCode, Dictionary<string, string> parameters = null)
        {
            var query = new StringBuilder($"ticket={Uri.EscapeDataString(Settings.Ticket ?? string.Empty)}");
            foreach (var parameter in parameters ?? new Dictionary<string, string>())
                query.Append($"&{Uri.EscapeDataString(parameter.Key)}={Uri.EscapeDataString(parameter.Value ?? string.Empty)}");
            return $"{serverBase}/Widget/{Uri.EscapeDataString(widgetCode)}?{query}";
        }

        public static string WrapLinkByFrame(this string url) =>
            $"<html><body style=\"margin:0\"><iframe src=\"{url}\" style=\"border:0;width:100%;height:100%\"></iframe></body></html>";
    }
}
