using Xamarin.Forms;

namespace Common.Core
{
    /// <summary>
    /// Layout values shared by the apps' pages.
    /// </summary>
    public static class DefaultValues
    {
        /// <summary>
        /// Keeps a page's content clear of the iOS status bar.
        /// </summary>
        public static Thickness DefaultThickness => new Thickness(0, Device.RuntimePlatform == Device.iOS ? 20 : 0, 0, 0);
    }
}
