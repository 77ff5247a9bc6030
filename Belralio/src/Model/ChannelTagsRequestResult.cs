/*
 * JSON models for channel tags. ChannelTag carries a channel's name, code, follow value and icon,
 * and ChannelTagsRequestResult wraps a list of them under TAGS.
 */
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Model;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Belralio.Model
{
    public class ChannelTag : RequestResult
    {
        private Command _openChannelCommand;

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("CODE")]
        public string Code { get; set; }

        [JsonProperty("FOLLOWING")]
        public int Following { get; set; }

        [JsonProperty("Icon")]
        public string Icon { get; set; }

        /// <summary>
        /// Falls back to the bundled profile.png when Icon is null or empty; otherwise it resolves
        /// Icon with GetContentFileUrl.
        /// </summary>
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

        public Command OpenChannelCommand => this._openChannelCommand ??
                                             (this._openChannelCommand = new Command((() => MessagingCenter.Send(ApplicationBase.Current, "OpenChannelAction", Code.Replace("@", "")))));
    }

    public class ChannelTagsRequestResult : RequestResult
    {
        [JsonProperty("TAGS")]
        public System.Collections.Generic.List<Belralio.Model.ChannelTag> Tags { get; set; }
    }
}
