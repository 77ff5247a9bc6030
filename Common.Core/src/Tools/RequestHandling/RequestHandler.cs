using Acr.UserDialogs;
using Common.Core.Model;

namespace Common.Core.Tools.RequestHandling
{
    public class RequestHandlingParameters
    {
        public RequestResult RequestResult { get; set; }

        public string DefaultErrorMessage { get; set; }

        public string DefaultSuccessMessage { get; set; }

        /// <summary>
        /// The error is shown in a dialog that the person closes, not in a toast.
        /// </summary>
        public bool IsAwaitingClosureOnErrorMessage { get; set; }
    }

    public class RequestHandlingResult
    {
        public bool IsNull { get; set; }

        public bool HasError { get; set; }
    }

    /// <summary>
    /// Judges a server reply and tells the person: the server's error (or the default one) on failure,
    /// the default success message on success.
    /// </summary>
    public static class RequestHandler
    {
        public static RequestHandlingResult HandleRequestResult(RequestHandlingParameters parameters)
        {
            var result = parameters.RequestResult;
            var handled = new RequestHandlingResult { IsNull = result == null, HasError = result == null || !result.Success };
            if (handled.HasError)
            {
                var message = string.IsNullOrEmpty(result?.ErrorMessage) ? parameters.DefaultErrorMessage : result.ErrorMessage;
                if (!string.IsNullOrEmpty(message))
                {
                    if (parameters.IsAwaitingClosureOnErrorMessage)
                        UserDialogs.Instance.Alert(message);
                    else
                        UserDialogs.Instance.Toast(message);
                }
            }
            else if (!string.IsNullOrEmpty(parameters.DefaultSuccessMessage))
            {
                UserDialogs.Instance.Toast(parameters.DefaultSuccessMessage);
            }
            return handled;
        }
    }
}
