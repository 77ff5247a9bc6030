// Stand-in: Plugin.DeviceInfo (what the device reports about itself).
using Plugin.DeviceInfo.Abstractions;
using Stubs;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Unknown,
        Android,
        iOS,
    }

    public interface IDeviceInfo
    {
        Platform Platform { get; }
        string Version { get; }
        string Model { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInformation();

        class DeviceInformation : IDeviceInfo
        {
            /// <summary>
            /// Fixed at Android here, while Plugin.DeviceInfo reports the real platform.
            /// </summary>
            public Platform Platform => Platform.Android;
            public string Version => DeviceSeam.Version;
            public string Model => DeviceSeam.Model;
        }
    }
}
