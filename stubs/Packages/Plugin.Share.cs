// Stand-in: Plugin.Share (sharing and the browser, shown on the device).
using System.Threading.Tasks;
using Plugin.Share.Abstractions;
using Stubs;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Text { get; set; }
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message);
        Task<bool> OpenBrowser(string url);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static IShare Current { get; } = new DeviceShare();

        class DeviceShare : IShare
        {
            public Task<bool> Share(ShareMessage message)
            {
                DeviceSeam.Show(new DeviceRequest { Kind = DeviceRequestKind.Share, Text = message.Text });
                // Nothing is shared; the request is only shown, and true is always returned.
                return Task.FromResult(true);
            }

            public Task<bool> OpenBrowser(string url)
            {
                DeviceSeam.Show(new DeviceRequest { Kind = DeviceRequestKind.Browser, Text = url });
                return Task.FromResult(true);
            }
        }
    }
}
