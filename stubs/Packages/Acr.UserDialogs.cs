// Stand-in: Acr.UserDialogs (dialogs, toasts and loading indicators shown on the device's screen).
using System;
using System.Threading.Tasks;
using Stubs;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Toast(string message, TimeSpan? dismissTimer = null);
        void Toast(ToastConfig config);
        void ShowError(string message, int timeoutMillis = 2000);
        void Alert(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        IProgressDialog Loading(string title = null);
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new DeviceDialogs();

        class DeviceDialogs : IUserDialogs
        {
            /// <summary>
            /// The dismissTimer argument is ignored, so the toast gets no duration, unlike
            /// Acr.UserDialogs, which keeps the toast up for that time when one is given.
            /// </summary>
            public void Toast(string message, TimeSpan? dismissTimer = null)
            {
                DeviceSeam.Show(new DeviceRequest { Kind = DeviceRequestKind.Toast, Text = message });
            }

            public void Toast(ToastConfig config)
            {
                Toast(config.Message);
            }

            /// <summary>
            /// The timeoutMillis argument is ignored, unlike Acr.UserDialogs, which shows the error
            /// for that many milliseconds.
            /// </summary>
            public void ShowError(string message, int timeoutMillis = 2000)
            {
                DeviceSeam.Show(new DeviceRequest { Kind = DeviceRequestKind.Error, Text = message });
            }

            public void Alert(string message, string title = null, string okText = null)
            {
                // The dialog stays on the device until answered; the caller does not wait for it.
                DeviceSeam.Ask(new DeviceRequest { Kind = DeviceRequestKind.Alert, Title = title, Text = message, Options = new[] { okText ?? "OK" } });
            }

            public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
            {
                var options = new[] { okText ?? "OK", cancelText ?? "Cancel" };
                var answer = await DeviceSeam.Ask(new DeviceRequest { Kind = DeviceRequestKind.Confirm, Title = title, Text = message, Options = options });
                return answer == options[0];
            }

            public IProgressDialog Loading(string title = null)
            {
                var dialog = new ProgressDialog { Title = title };
                dialog.Show();
                return dialog;
            }
        }

        class ProgressDialog : IProgressDialog
        {
            public string Title { get; set; }
            public bool IsShowing { get; private set; }

            public void Show()
            {
                if (IsShowing)
                    return;
                IsShowing = true;
                DeviceSeam.Show(new DeviceRequest { Kind = DeviceRequestKind.Loading, Text = Title });
            }

            public void Hide()
            {
                if (!IsShowing)
                    return;
                IsShowing = false;
                DeviceSeam.Show(new DeviceRequest { Kind = DeviceRequestKind.LoadingHidden, Text = Title });
            }

            public void Dispose()
            {
                Hide();
            }
        }
    }
}
