/*
 * Supplies the side menu with the user's name, an avatar URL, a background color chosen by
 * application id, and whether the chat icons are shown. Only IconUrl and Icon raise change
 * notifications; the other properties are recomputed on every read.
 */
using Acr.UserDialogs;
using Common.Core.ViewModel;
using Common.Core.Helpers;
using Xamarin.Forms;

namespace Wms.ViewModel
{
    public class MenuViewModel : BaseViewModel
    {
        private string _iconUrl;
        private string _icon;

        public string IconUrl
        {
            get => this._iconUrl;
            set => SetPropertyChanged(ref this._iconUrl, value);
        }
        
        /// <summary>
        /// Setting Icon also refreshes IconUrl, so views bound to IconUrl update without anyone
        /// setting it directly.
        /// </summary>
        public string Icon
        {
            get => this._icon;
            set
            {
                SetPropertyChanged(ref this._icon, value);
                // A null or empty icon falls back to the bundled "user_photo.png"; otherwise the
                // icon value is turned into a file URL.
                this.IconUrl = string.IsNullOrEmpty(this._icon)
                    ? "user_photo.png"
                    : this._icon.GetFileUrl();
            }
        }
        
        /// <summary>
        /// The color is chosen on each read from the current application id; any id other than the
        /// two listed gets the default color.
        /// </summary>
        public string BackgroundColorMenuPage
        {
            get
            {
                string color;

                switch (Common.Core.ApplicationBase.Current.AppId)
                {
                    case "MOBILITY":
                        color = "#353943";
                        break;
                    case "MP":
                        color = "#262930";
                        break;
                    default:
                        color = "#261839";
                        break;
                }

                return color;
            }
        }

        /// <summary>
        /// Read from settings on every access without a change notification, so a bound label only
        /// updates when the binding is refreshed.
        /// </summary>
        public string UserName => Common.Core.Helpers.Settings.UserName;

        /// <summary>
        /// Chat icons show only when Belralio settings are loaded and list at least one channel.
        /// </summary>
        public bool IsVisibleBelralioIcons => Belralio.Settings.Properties != null && Belralio.Settings.Properties.AvailableChannels?.Count > 0;
    }
}
