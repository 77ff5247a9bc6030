/*
 * JSON model for one notification. It implements ITimeEntity and offers a cached command that
 * opens the notification through MessagingCenter.
 */
using System;
using Common.Core.Helpers;
using Xamarin.Forms;

namespace Belralio.Model
{
    public class Notification : ITimeEntity
    {
        private Command _openNotificationCommand;

        [Newtonsoft.Json.JsonProperty("ID")]
        public int Id { get; set; }

        [Newtonsoft.Json.JsonProperty("CONTENT")]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonProperty("ICON")]
        public string Icon { get; set; }

        /// <summary>
        /// Not serialized. It uses profile.png when Icon is null or empty, and otherwise the
        /// content URL built by GetContentFileUrl.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string IconUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(Icon))
                {
                    return this.Icon.GetContentFileUrl();
                }
                return "profile.png";
            }
        }

        [Newtonsoft.Json.JsonProperty("HEADER")]
        public string Header { get; set; }

        [Newtonsoft.Json.JsonProperty("TIMESTAMP")]
        public DateTime TimeStamp { get; set; }

        [Newtonsoft.Json.JsonProperty("PARAMS")]
        public string Parameters { get; set; }

        /// <summary>
        /// Exposes TimeStamp for ITimeEntity. It is ignored by JSON so the value is not written
        /// twice.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DateTime Time
        {
            get { return TimeStamp; }
        }

        /// <summary>
        /// Built on first access and reused. Executing it sends OpenNotification with this
        /// notification as the sender.
        /// </summary>
        public Command OpenNotificationCommand => this._openNotificationCommand ??
                                                  (this._openNotificationCommand = new Command((() => MessagingCenter.Send<Notification>(this, "OpenNotification"))));
    }
}
