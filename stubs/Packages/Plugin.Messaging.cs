// Stand-in: Plugin.Messaging (phone call, SMS and e-mail, shown on the device).
using Stubs;

namespace Plugin.Messaging
{
    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }
        void MakePhoneCall(string number);
    }

    public interface ISmsTask
    {
        bool CanSendSms { get; }
        void SendSms(string recipient);
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        void SendEmail(string to);
    }

    public interface IMessaging
    {
        IPhoneCallTask PhoneDialer { get; }
        ISmsTask SmsMessenger { get; }
        IEmailTask EmailMessenger { get; }
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new DeviceMessaging();

        class DeviceMessaging : IMessaging, IPhoneCallTask, ISmsTask, IEmailTask
        {
            public IPhoneCallTask PhoneDialer => this;
            public ISmsTask SmsMessenger => this;
            public IEmailTask EmailMessenger => this;

            /// <summary>
            /// Always true here, while Plugin.Messaging reports what the device can do.
            /// </summary>
            public bool CanMakePhoneCall => true;
            public bool CanSendSms => true;
            public bool CanSendEmail => true;

            /// <summary>
            /// Nothing is dialled or sent; the request is only recorded and shown.
            /// </summary>
            public void MakePhoneCall(string number) => DeviceSeam.Show(new DeviceRequest { Kind = DeviceRequestKind.PhoneCall, Text = number });
            public void SendSms(string recipient) => DeviceSeam.Show(new DeviceRequest { Kind = DeviceRequestKind.Sms, Text = recipient });
            public void SendEmail(string to) => DeviceSeam.Show(new DeviceRequest { Kind = DeviceRequestKind.Email, Text = to });
        }
    }
}
