using Common.Core.Properties;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
    public static class PageExtensions
    {
        /// <summary>
        /// The page inside a navigation page; with useAppColor its bar takes the app's colour.
        /// </summary>
        public static Page WithinNavigationPage(this Page page, bool useAppColor = false)
        {
            var navigationPage = new NavigationPage(page);
            if (useAppColor && ApplicationBase.Current != null)
            {
                navigationPage.BarBackgroundColor = ApplicationBase.Current.MainAppColor;
                navigationPage.BarTextColor = Color.White;
            }
            return navigationPage;
        }

        /// <summary>
        /// A toolbar button that closes the modal page.
        /// </summary>
        public static void AddDoneButton(this Page page, string text)
        {
            page.ToolbarItems.Add(new ToolbarItem(text, null, async () => await page.Navigation.PopModalAsync()));
        }

        public static void AddCancelButton(this Page page) => page.AddDoneButton(Resources.Cancel);
    }
}
