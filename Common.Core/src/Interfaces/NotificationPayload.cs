using System.Collections.Generic;

namespace Common.Core.Interfaces
{
    public enum NotificationInteractionType
    {
        Default,
        Opened,
        Decremental
    }

    /// <summary>
    /// A push's content: its action, the keys that go with it (URI, HUBID, CHATID, TIMESTAMP ...) and
    /// how it reached the app.
    /// </summary>
    public class NotificationPayload
    {
        public string Action { get; set; }

        public int Id { get; set; }

        public string Message { get; set; }

        public Dictionary<string, object> Payload { get; set; } = new Dictionary<string, object>();

        public NotificationInteractionType NotificationInteractionType { get; set; }
    }

    /// <summary>
    /// A push as it arrives over the live connection.
    /// </summary>
    public class IncomingPushNotificationEventArgs
    {
        public string Message { get; set; }

        public object Payload { get; set; }
    }

    public enum DeviceOrientation
    {
        Portrait,
        Landscape
    }

    public interface ILocalize
    {
        void SetLocale(string culture);
    }

    public interface ILinkReplacer
    {
        string Exec(string linkedText);
    }

    public interface IMacAddressProvider
    {
        string MacAddress { get; }
    }

    public interface IVersionProvider
    {
        string VersionName { get; }

        string AssemblyCode { get; }
    }

    /// <summary>
    /// The short sound that confirms a scanned code.
    /// </summary>
    public interface IScanSound
    {
        void Play();
    }
}
